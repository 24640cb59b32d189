/*
 * Checks the pattern geometry directly, without commands. It covers where the band lies for each
 * alignment and on closed curves, and how pitch, shape and the clean option place the loop
 * vertices. It also covers how corners, faces, cut-outs and two-curve battings come out, and how
 * the axis is chosen. Most cases draw a band of width 2 along simple polylines with Z as the axis,
 * and the helpers Z, Polyline and Points are shared with the command and data tests. The assembly
 * attribute here turns off parallel test runs for every test class in the assembly.
 */
using Batting;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class PatternTests
    {
        internal static readonly Vector3d Z = Vector3d.ZAxis;

        /// <summary>
        /// Reads the numbers as x,y pairs at z=0; a trailing odd number is dropped by the integer
        /// division.
        /// </summary>
        internal static PolylineCurve Polyline(params double[] xy) =>
            new PolylineCurve(Enumerable.Range(0, xy.Length / 2).Select(i => new Point3d(xy[2 * i], xy[2 * i + 1], 0)));

        /// <summary>
        /// Joins the vertices of all the curves, in order, into one list, reading each curve as a
        /// polyline.
        /// </summary>
        internal static List<Point3d> Points(IEnumerable<Curve> curves) =>
            curves.SelectMany(curve => { curve.TryGetPolyline(out var p); return p; }).ToList();

        private static List<Point3d> Line(double length, BattingStyle style, bool clean = true) =>
            Points(BattingPattern.Create(Polyline(0, 0, length, 0), 2, Z, style, clean));

        [Theory]
        [InlineData(Alignment.Centre, -1, 1)]
        [InlineData(Alignment.Left, 0, 2)]
        [InlineData(Alignment.Right, -2, 0)]
        public void TheBandLiesWhereTheAlignmentPutsIt(Alignment alignment, double lo, double hi)
        {
            // For width 2 along +x with Z up, Left puts the band on +y from 0 to 2, Right puts it
            // on -y, and Centre runs from -1 to 1.
            var points = Line(10, new BattingStyle { Alignment = alignment });
            Assert.Equal(lo, points.Min(p => p.Y), 6);
            Assert.Equal(hi, points.Max(p => p.Y), 6);
        }

        [Fact]
        public void OnAClosedCurveLeftIsInsideAndRightOutsideWhicheverWayItRuns()
        {
            foreach (var square in new[] { Polyline(0, 0, 10, 0, 10, 10, 0, 10, 0, 0), Polyline(0, 0, 0, 10, 10, 10, 10, 0, 0, 0) })
            {
                var inside = Points(BattingPattern.Create(square, 2, Z, new BattingStyle { Alignment = Alignment.Left }));
                Assert.All(inside, p => Assert.InRange(p.X, -1e-9, 10 + 1e-9));
                Assert.Contains(inside, p => p.X > 1.9 && p.X < 8 && p.Y > 1 && p.Y < 9);
                var outside = Points(BattingPattern.Create(square, 2, Z, new BattingStyle { Alignment = Alignment.Right, Corners = Corners.Butt }));
                Assert.All(outside, p => Assert.False(p.X > 1e-9 && p.X < 10 - 1e-9 && p.Y > 1e-9 && p.Y < 10 - 1e-9));
            }
        }

        // A zig-zag is a point at each face: one loop touches the far face once.
        [Theory]
        [InlineData(1, 10)]
        [InlineData(2, 5)]
        [InlineData(0.5, 20)]
        public void ThePitchIsHalfTheWidthTimesTheSpacing(double spacing, int loops)
        {
            // Pitch is 2/2 times spacing, so along 10 units spacing 2 gives 5 loops. That makes 11
            // vertices, 5 of them on the far face at y=1 of the centred band from -1 to 1.
            var points = Line(10, new BattingStyle { Shape = 0, Spacing = spacing });
            Assert.Equal(2 * loops + 1, points.Count);
            Assert.Equal(loops, points.Count(p => p.Y > 0.999));
        }

        [Fact]
        public void ShapeZeroGoesStraightAcrossAndShapeOneRoundsTheLoops()
        {
            // Default spacing 1 gives pitch 1, so the zig-zag steps 0.5 in x per vertex.
            var zig = Line(10, new BattingStyle { Shape = 0 });
            Assert.All(zig.Zip(zig.Skip(1)), s => Assert.Equal(0.5, s.Second.X - s.First.X, 9));
            var round = Line(10, new BattingStyle { Shape = 1 });
            Assert.True(round.Count > zig.Count);
            // The rounded loops cross on lines square to the base, a quarter pitch into each loop.
            Assert.Contains(round.Zip(round.Skip(1)), s => s.First.X == s.Second.X && System.Math.Abs(s.First.X - 0.25) < 1e-9);
            Assert.Contains(round, p => System.Math.Abs(p.Y) < 0.99 && System.Math.Abs(p.Y) > 0.5 && System.Math.Abs(p.X % 0.5 - 0.25) > 0.01);
        }

        [Fact]
        public void CleanFitsWholeLoopsAndThePreviewStopsPartWay()
        {
            // At pitch 1, 10.2 units hold 10 whole loops. Clean keeps 21 vertices and stretches
            // them to end at 10.2 on the starting face y=-1. The preview instead runs on past
            // x=10, climbing 4 in y per unit of x, so 0.2 further puts it at -1 + 0.8 = -0.2.
            var clean = Line(10.2, new BattingStyle { Shape = 0 });
            Assert.Equal(21, clean.Count);
            Assert.Equal(10.2, clean[^1].X, 9);
            Assert.Equal(-1, clean[^1].Y, 9);
            var preview = Line(10.2, new BattingStyle { Shape = 0 }, clean: false);
            Assert.Equal(10.2, preview[^1].X, 9);
            Assert.Equal(-0.2, preview[^1].Y, 9);
        }

        [Fact]
        public void TheCornersOfAnLShapedPolyline()
        {
            var l = Polyline(0, 0, 10, 0, 10, 10);
            // Fan sweeps round the outside of the corner, within the band.
            var fan = Points(BattingPattern.Create(l, 2, Z, new BattingStyle())).Where(p => p.X > 10 && p.Y < 0).ToList();
            Assert.NotEmpty(fan);
            // The fan stays within the half width, 1, of the corner at 10,0.
            Assert.All(fan, p => Assert.InRange(p.DistanceTo(new Point3d(10, 0, 0)), 0, 1 + 1e-9));

            var butt = BattingPattern.Create(l, 2, Z, new BattingStyle { Corners = Corners.Butt }).Select(c => Points([c])).ToList();
            Assert.Equal(2, butt.Count);
            // With Butt, the first run stops at the corner's x=10 and the second starts from y=0.
            Assert.Equal(10, butt[0][^1].X, 9);
            Assert.Equal(0, butt[1][0].Y, 9);

            // Both runs end on the bisector x + y = 10, the outer face's longer.
            var mitre = BattingPattern.Create(l, 2, Z, new BattingStyle { Corners = Corners.Mitre, Shape = 0 }).Select(c => Points([c])).ToList();
            Assert.Equal(2, mitre.Count);
            foreach (var p in new[] { mitre[0][^1], mitre[1][0] }) Assert.Equal(10, p.X + p.Y, 9);
            // The outer face of the centred band is y=-1, so its end on x + y = 10 lies at x=11.
            Assert.Equal(11, mitre[0][^1].X, 9);
        }

        [Fact]
        public void BetweenTwoCurvesTheLoopsFollowAGapThatVaries()
        {
            var a = Polyline(0, 0, 10, 0);
            foreach (var b in new[] { Polyline(0, 2, 10, 4), Polyline(10, 4, 0, 2) })
            {
                // The gap grows from 2 to 4, and Thickness gives 3 whichever way the second curve
                // runs.
                Assert.Equal(3, BattingPattern.Thickness(a, b, Z), 9);
                var points = Points(BattingPattern.CreateBetween(a, b, Z, new BattingStyle { Shape = 0 }));
                Assert.All(points, p => Assert.InRange(p.Y, -1e-9, 2 + 0.2 * p.X + 1e-9));
                Assert.Contains(points, p => p.X < 1 && p.Y > 1.99);
                Assert.Contains(points, p => p.X > 9 && p.Y > 3.7);
            }
        }

        [Fact]
        public void FacesAreTheBandsEdges()
        {
            var open = BattingPattern.Faces(Polyline(0, 0, 10, 0), 2, Z, Alignment.Left).Select(c => Points([c])).ToList();
            Assert.All(open[0], p => Assert.Equal(0, p.Y, 9));
            Assert.All(open[1], p => Assert.Equal(2, p.Y, 9));
            var closed = BattingPattern.Faces(Polyline(0, 0, 10, 0, 10, 10, 0, 10, 0, 0), 2, Z, Alignment.Centre);
            Assert.All(closed, face => Assert.True(face.IsClosed));
            // The second face is the inner one, with a corner at 9,9, one unit inside the square's
            // corner.
            Assert.Contains(Points([closed[1]]), p => p.X == 9 && p.Y == 9);
        }

        [Fact]
        public void CutOutsSplitARun()
        {
            var line = Polyline(0, 0, 10, 0);
            // With no cutters, the input curve itself comes back.
            Assert.Same(line, Assert.Single(BattingPattern.CutOut(line, [], Z, 2)));
            var hole = Polyline(4, -1, 6, -1, 6, 1, 4, 1, 4, -1);
            // The second cutter starts at 9.9999 and reaches past the line's end, so it only trims
            // the end. That leaves two pieces, 0 to 4 and 6 to 9.9999.
            var pieces = BattingPattern.CutOut(line, [hole, Polyline(9.9999, -1, 10.1, -1, 10.1, 1, 9.9999, 1, 9.9999, -1)], Z, 2);
            Assert.Equal(2, pieces.Count);
            Assert.Equal(4, pieces[0].PointAtEnd.X, 9);
            Assert.Equal(6, pieces[1].PointAtStart.X, 9);
            Assert.Equal(9.9999, pieces[1].PointAtEnd.X, 9);
            // A closed curve cut once is one piece, from one side of the cut round to the other.
            var square = Polyline(0, 0, 10, 0, 10, 10, 0, 10, 0, 0);
            var ring = Assert.Single(BattingPattern.CutOut(square, [hole], Z, 2));
            Assert.Equal(6, ring.PointAtStart.X, 9);
            Assert.Equal(4, ring.PointAtEnd.X, 9);
        }

        [Fact]
        public void TheAxisIsTheCurvesPlanesNormalOnTheFallbacksSide()
        {
            var upright = new PolylineCurve([new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 0, 5)]);
            // The L stands in the XZ plane, whose normal lies along ±y. The fallback has a
            // negative y, so that sign is picked.
            var axis = BattingPattern.Axis(upright, null, new Vector3d(0, -1, 1));
            Assert.Equal(-1, axis.Y, 9);
            var line = Polyline(0, 0, 10, 0);
            // A single straight line spans no plane, so the fallback itself is returned.
            Assert.Equal(new Vector3d(0, 1, 0), BattingPattern.Axis(line, null, new Vector3d(0, 1, 0)));
            // The line and the second curve together lie in the XY plane, giving an axis along z
            // on the side of the Z fallback.
            Assert.Equal(1, BattingPattern.Axis(line, Polyline(0, 2, 10, 3), Z).Z, 9);
        }
    }
}
