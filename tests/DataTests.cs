/*
 * Checks BattingData on its own. Writing it to a binary archive and reading it back must restore
 * every field, and transforming a batting curve must update the stored width, base and axis.
 * BattingSet must find a set's primary and pieces and keep the primary's id when the set is
 * replaced.
 */
using Batting;
using Rhino;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;
using Rhino.Geometry;
using System.IO;
using System.Linq;
using Xunit;
using static Tests.PatternTests;

namespace Tests
{
    public class DataTests
    {
        /// <summary>
        /// Every style field is set, so one Assert.Equal on the read style covers them all.
        /// </summary>
        private static readonly BattingStyle Style = new() { Shape = 0.5, Spacing = 1.5, Corners = Corners.Mitre, Alignment = Alignment.Right, Faces = true };

        private static BattingData Data(GeometryBase geometry) => BattingData.From(geometry);

        [Fact]
        public void WhatWriteWroteReadGivesBack()
        {
            var hole = Polyline(4, -1, 6, -1, 6, 1, 4, 1, 4, -1);
            // Build returns the set's curves, and the first one carries the data: base along y=0,
            // other along y=3, width 2 and the square hole as exclusion.
            var written = Data(BattingData.Build(Polyline(0, 0, 10, 0), Polyline(0, 3, 10, 3), 2, Z, Style, [hole])[0]);
            var stream = new MemoryStream();
            ((UserData)written).WriteTo(new BinaryArchiveWriter(stream));
            // The stream is rewound so the reader starts at what the writer put down.
            stream.Position = 0;
            var read = new BattingData();
            Assert.True(((UserData)read).ReadFrom(new BinaryArchiveReader(stream)));
            Assert.Equal(written.Width, read.Width);
            Assert.Equal(written.Axis, read.Axis);
            Assert.Equal(Style, read.Style);
            Assert.Equal(written.SetId, read.SetId);
            Assert.Equal(10, read.Base.PointAtEnd.X);
            Assert.Equal(3, read.Other.PointAtStart.Y);
            Assert.Equal(6, read.Exclusions.Single().PointAt(1).X);
        }

        [Fact]
        public void AUniformScaleScalesTheWidthAndAMirrorOrMoveDoesNot()
        {
            var curve = BattingData.Build(Polyline(0, 0, 10, 0), null, 2, Z, new BattingStyle())[0];
            // A uniform scale of 3 about the origin takes width 2 to 6 and the base end from x=10
            // to x=30.
            curve.Transform(Transform.Scale(new Point3d(), 3));
            Assert.Equal(6, Data(curve).Width, 9);
            Assert.Equal(30, Data(curve).Base.PointAtEnd.X, 9);
            // Mirroring across the plane x=0 and moving up 5 leave the width at 6, send the end to
            // -30,5 and keep the axis a unit vector.
            curve.Transform(Transform.Mirror(new Plane(new Point3d(), new Vector3d(1, 0, 0))));
            curve.Transform(Transform.Translation(new Vector3d(0, 5, 0)));
            Assert.Equal(6, Data(curve).Width, 9);
            Assert.Equal(-30, Data(curve).Base.PointAtEnd.X, 9);
            Assert.Equal(5, Data(curve).Base.PointAtEnd.Y, 9);
            Assert.Equal(1, Data(curve).Axis.Length, 9);
        }

        [Fact]
        public void ASetsPrimaryAndPiecesAreFoundAgainAndReplaceKeepsTheId()
        {
            var doc = new RhinoDoc();
            var style = new BattingStyle { Corners = Corners.Butt };
            // The Butt L gives two curves, so two ids come back, with the primary first.
            var ids = BattingSet.Add(doc, BattingData.Build(Polyline(0, 0, 10, 0, 10, 10), null, 2, Z, style), null);
            Assert.Equal(2, ids.Count);
            var primary = doc.Objects.FindId(ids[0]);
            var piece = doc.Objects.FindId(ids[1]);
            Assert.Same(primary, BattingSet.Primary(piece));
            Assert.Equal([piece], BattingSet.Pieces(primary));
            Assert.Equal([primary], BattingSet.Primaries([piece, primary]));
            Assert.Null(BattingSet.Primary(doc.Objects.FindId(doc.Objects.AddCurve(Polyline(0, 0, 1, 0)))));

            // The new base has three segments, so with Butt corners the rebuilt set again has two
            // pieces beside the primary, under new ids. The primary object and its id stay the
            // same.
            BattingSet.Replace(primary, Data(primary.Geometry).Rebuild(baseCurve: Polyline(0, 0, 5, 0, 5, 5, 0, 5)), true);
            Assert.Same(primary, doc.Objects.FindId(ids[0]));
            Assert.Null(doc.Objects.FindId(ids[1]));
            Assert.Equal(2, BattingSet.Pieces(primary).Count());
            Assert.Equal(5, Data(primary.Geometry).Base.PointAtEnd.Y);
        }
    }
}
