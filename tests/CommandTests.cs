/*
 * Runs the Batting commands and Grasshopper components from typed scripts and checks what they
 * leave behind: objects looked up by their Number, the BattingData on their geometry, console
 * messages and captured views. Each test instance starts a new document and resets the plug-in's
 * shared options. Run then feeds the scripts in order and returns all the console text they wrote.
 */
using Batting;
using BattingGH;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using RhinoApplication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // Each job typed into the application, as RhinoApp.RunScript runs it, in a new document.
    public class CommandTests
    {
        /// <summary>
        /// A static constructor runs once for the type, so the application starts a single time for
        /// all these tests.
        /// </summary>
        static CommandTests() => Program.Start(typeof(BattingPlugIn).Assembly, typeof(BattingGHInfo).Assembly);

        public CommandTests()
        {
            new RhinoDoc();
            // The plug-in instance outlives each test, so an option set by an earlier script, such
            // as DeleteInput=Yes, would otherwise carry over into the next test.
            BattingPlugIn.Instance.Style = new BattingStyle();
            BattingPlugIn.Instance.DeleteInput = false;
        }

        private static string Run(params string[] scripts)
        {
            // Output from every script goes to one writer, and the previous console is put back
            // before the text is returned.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            foreach (var script in scripts) RhinoApp.RunScript(script);
            Console.SetOut(console);
            return output.ToString();
        }

        private static List<RhinoObject> Objects => RhinoDoc.ActiveDoc.Objects.Items;
        /// <summary>
        /// Gives null when no object has that number, and Data then passes null on as the geometry.
        /// </summary>
        private static RhinoObject Object(int number) => Objects.FirstOrDefault(obj => obj.Number == number);
        private static BattingData Data(int number) => BattingData.From(Object(number)?.Geometry);
        private static List<RhinoObject> Battings => BattingSet.Primaries(Objects);
        private static IEnumerable<Point3d> Points => PatternTests.Points(Objects.Where(BattingSet.IsBatting).Select(obj => (Curve)obj.Geometry));

        [Fact]
        public void Batting()
        {
            Assert.Contains("Enter is not accepted", Run("Batting 0,0 Enter"));
            // The five asserted base points are 0,0 5,0 5,5 0,5 and the closing 0,0, so neither
            // 0,0.0005 nor the undone 5,0 leaves a vertex. The width is picked as the distance
            // from 0,0 to 0,3. The second script escapes after setting width 7 and adds no
            // batting, and the remembered width stays 3.
            Run("Batting 0,0 0,0.0005 5,0 Undo 5,0 Width 0,0 0,3 Shape=0 Spacing=2 Corners=Butt Align=Left Faces 5,5 0,5 Close", "Batting 0,0 5,0 Width 7 Escape");
            Assert.Equal(3, Data(1).Width);
            Assert.Equal(new BattingStyle { Shape = 0, Spacing = 2, Corners = Corners.Butt, Alignment = Alignment.Left, Faces = true }, Data(1).Style);
            Assert.Equal(5, Data(1).Base.ToNurbsCurve().Points.Count);
            Assert.Equal(3, BattingPlugIn.Instance.GetWidth(RhinoDoc.ActiveDoc));
            Assert.Single(Battings);
        }

        [Fact]
        public void CurveToBatting()
        {
            Run("Polyline 0,0 4,0 4,4 0,4 Close", "Polyline 0,10 5,10 Enter");
            var id = Object(1).Id;
            // Width 0.0005 is refused with the width message and 0.5 is taken. Align=Inside on the
            // closed square is stored as Left. The open line ends up Right, and its width, left at
            // Enter, is the 0.5 just used.
            var output = Run("CurveToBatting 1 Enter Align=Inside 0.0005 DeleteInput=Yes 0.5", "CurveToBatting 2 Enter Align=Inside Align=Right DeleteInput=No Enter");
            Assert.Contains("The width must be greater than zero.", output);
            Assert.Contains("Invalid value for Align.", output);
            // DeleteInput=Yes turns the square itself into the batting under its own id. With
            // DeleteInput=No, object 2 stays a plain curve and the batting is added as object 3.
            Assert.Equal(id, Object(1).Id);
            Assert.Equal((0.5, Alignment.Left), (Data(1).Width, Data(1).Style.Alignment));
            Assert.Null(Data(2));
            Assert.Equal((0.5, Alignment.Right), (Data(3).Width, Data(3).Style.Alignment));
        }

        [Fact]
        public void BattingBetween()
        {
            Run("Polyline 0,0 10,0 Enter", "Polyline 0,2 10,4 Enter");
            Assert.Contains("Invalid input: Corners=Butt", Run("BattingBetween 1 Shape=0 Corners=Butt DeleteInput=Yes 2"));
            // The gap runs from 2 at x=0 to 4 at x=10, and the width is 3, as Thickness gives in
            // PatternTests. DeleteInput=Yes keeps curve 1 as the batting and deletes curve 2.
            Assert.Equal(3, Data(1).Width, 9);
            Assert.Equal(0, Data(1).Style.Shape);
            Assert.Null(Object(2));
            Assert.All(Points, p => Assert.InRange(p.Y, -1e-9, 2 + 0.2 * p.X + 1e-9));
        }

        [Fact]
        public void BattingWidth()
        {
            Run("Polyline 0,0 10,0 Enter", "Polyline 0,2 10,4 Enter", "BattingBetween 1 2", "Batting 0,5 10,5 Enter");
            // Batting 3 lies between two curves, so the width message appears. With 3 and 4 both
            // picked, only batting 4 takes width 2.
            Assert.Contains("Battings between two curves take their width from the curves.", Run("BattingWidth 3 Enter", "BattingWidth 3 4 Enter 2"));
            Assert.Equal(2, Data(4).Width);
            Assert.Equal(3, Data(3).Width, 9);
        }

        [Fact]
        public void BattingMatch()
        {
            Run("Batting 0,0 10,0 Enter", "Batting 0,5 10,5 Width=2 Shape=0 Enter", "Polyline 0,10 10,10 Enter", "Polyline 0,13 10,13 Enter", "BattingBetween 3 4");
            // Batting 2 is the source: both targets take its shape 0, and batting 1 also takes its
            // width 2, but batting 5 keeps the width 3 its curves give.
            Run("BattingMatch 1 5 Enter 2");
            Assert.Equal((2, 0.0), (Data(1).Width, Data(1).Style.Shape));
            Assert.Equal((3, 0.0), (Data(5).Width, Data(5).Style.Shape));
        }

        [Fact]
        public void BattingExclude()
        {
            // The rectangle spans x 4 to 6, so the batting becomes two batting objects with no
            // vertex between them; Clear later rejoins them into one.
            Run("Batting 0,0 10,0 Enter", "Polyline 4,-3 6,-3 6,3 4,3 Close", "BattingExclude 1 Enter 2 Enter");
            Assert.Equal(2, Objects.Count(BattingSet.IsBatting));
            Assert.DoesNotContain(Points, p => p.X > 4 && p.X < 6);
            Run("BattingExclude 1 Enter Clear");
            Assert.Empty(Data(1).Exclusions);
            Assert.Equal(1, Objects.Count(BattingSet.IsBatting));
        }

        [Fact]
        public void BattingExtractBase()
        {
            Run("Polyline 0,0 10,0 Enter", "Polyline 0,2 10,4 Enter", "BattingBetween 1 DeleteInput=Yes 2", "BattingExtractBase 1 Enter");
            Assert.Equal(new Point3d(10, 4, 0), ((Curve)Object(4).Geometry).PointAtEnd);
            Assert.All(new[] { Object(3), Object(4) }, obj => Assert.True(obj.IsSelected(false) == 1 && !BattingSet.IsBatting(obj)));
        }

        [Fact]
        public void SelBatting()
        {
            // The Butt corner splits the L into two runs, so two sets make three batting objects.
            // All three are selected while the plain polyline is not.
            Run("Batting 0,0 5,0 5,5 Corners=Butt Enter", "Batting 0,10 5,10 Enter", "Polyline 0,20 1,20 Enter");
            Assert.Contains("2 battings selected.", Run("SelBatting"));
            Assert.Equal(3, Objects.Count(obj => obj.IsSelected(false) == 1));
        }

        [Fact]
        public void GripsRebuildTheSet()
        {
            Run("Polyline 0,0 10,0 Enter", "Polyline 0,2 10,4 5,6 Enter", "BattingBetween 1 Faces 2", "Polyline 0,-5 5,-5 Enter", "PointsOn 3 6 Enter");
            // The grips are the two points of curve 1 followed by the three of curve 2, so grip 4
            // is the other curve's end.
            Assert.Equal(5, Object(3).GetGrips().Length);
            var setId = Data(3).SetId;
            // Dragging that grip to 5,10 rebuilds the set, while grip 1 of the plain polyline 6
            // moves only that polyline's end.
            Run("MoveGrip 3 4 5,10", "MoveGrip 6 1 5,-4");
            Assert.Contains(RhinoDoc.ActiveDoc.Views.ActiveView.Drawn.Items, d => d.Points[^1].DistanceTo(new Point3d(5, 10, 0)) < 1e-9);
            Assert.Equal((new Point3d(5, 10, 0), setId), (Data(3).Other.PointAtEnd, Data(3).SetId));
            // The rebuilt pieces are new objects, so number 4 is gone, but the set keeps its id
            // and its two pieces.
            Assert.Null(Object(4));
            Assert.Equal(2, BattingSet.Pieces(Object(3)).Count());
            Assert.Equal(new Point3d(5, -4, 0), ((Curve)Object(6).Geometry).PointAtEnd);
        }

        [Fact]
        public void TheGuideShowsWhileSelectedOrGripsAreOn()
        {
            string path = Path.GetTempFileName();
            // Selecting all and turning points on shows the dashed guide, found as
            // stroke-dasharray in the captured file. Grips come on for the primary only, not for
            // the second Butt piece.
            Run("Batting 0,0 5,0 5,5 Corners=Butt Enter", "SelAll", "PointsOn", $"ViewCapture {path}");
            Assert.Equal((true, false), (Object(1).GripsOn, Object(2).GripsOn));
            Assert.Contains("stroke-dasharray", File.ReadAllText(path));
            Run("SelNone", "PointsOff 1 Enter", $"ViewCapture {path}");
            Assert.DoesNotContain("stroke-dasharray", File.ReadAllText(path));
        }

        [Fact]
        public void TransformsCarryTheData()
        {
            // Object 3 is the piece left by the cut. Move, Scale 2 about the origin and Mirror
            // across x=0 take the base end from 10,0 to 10,10, then 20,20, then -20,20, and the
            // width from 1 to 2. The rectangle stays put, yet the gap follows, from x 4..6 to
            // 8..12 and then -12..-8.
            Run("Batting 0,0 10,0 Enter", "Polyline 4,-3 6,-3 6,3 4,3 Close", "BattingExclude 1 Enter 2 Enter",
                "Move 1 3 Enter 0,0 0,10", "Scale 1 3 Enter 0,0 2", "Mirror 1 3 Enter 0,0 0,1", "BattingWidth 1 Enter Enter");
            Assert.Equal(2, Data(1).Width, 9);
            Assert.Equal(new Point3d(-20, 20, 0), Data(1).Base.PointAtEnd);
            Assert.All(Points, p => Assert.InRange(p.Y, 19 - 1e-9, 21 + 1e-9));
            Assert.DoesNotContain(Points, p => p.X > -12 && p.X < -8);
        }

        [Fact]
        public void ACopyHasItsOwnData()
        {
            Run("Batting 0,0 10,0 Enter", "Copy 1 Enter 0,0 0,5", "BattingWidth 2 Enter 3");
            Assert.Equal((1, 0.0), (Data(1).Width, Data(1).Base.PointAtStart.Y));
            Assert.Equal((3, 5.0), (Data(2).Width, Data(2).Base.PointAtStart.Y));
        }

        [Fact]
        public void SaveThenOpen()
        {
            string path = Path.GetTempFileName();
            Run("Polyline 0,0 10,0 Enter", "Polyline 0,2 10,4 Enter", "Polyline 4,-3 6,-3 6,3 4,3 Close", "BattingBetween 1 Faces 2", "BattingExclude 4 Enter 3 Enter");
            var (saved, pieces) = (Data(4), BattingSet.Pieces(Object(4)).Count());
            Run($"Save {path}", $"Open {path}");
            var data = Data(4);
            Assert.Equal((saved.Width, saved.Axis, saved.Style, saved.SetId), (data.Width, data.Axis, data.Style, data.SetId));
            Assert.Equal((saved.Other.PointAtEnd, saved.Exclusions.Count), (data.Other.PointAtEnd, data.Exclusions.Count));
            Assert.Equal(pieces, BattingSet.Pieces(Object(4)).Count());
            Run("BattingExclude 4 Enter Clear");
            Assert.Empty(Data(4).Exclusions);
        }

        [Fact]
        public void TheBattingComponent()
        {
            Run("Polyline 0,0 10,0 Enter", "Polyline 4,-3 6,-3 6,3 4,3 Close", "Batting 0,5 1,5 Width=3 Enter");
            // The first script gives curve 1, width Enter, shape 0, spacing 2, Butt, Left, faces
            // true and rectangle 2 as exclusion, so the cut yields two runs and four faces. The
            // second gives width -1 and Enter for the rest.
            var output = Run("Grasshopper Batting 1 Enter 0 2 Butt Left true 2 Bake", "Grasshopper Batting 1 -1 Enter Enter Enter Enter Enter Enter Enter");
            Assert.Contains("Batting: 2\nFaces: 4", output.ReplaceLineEndings("\n"));
            Assert.Contains("Error: The width must be greater than zero.\nBatting: 0", output.ReplaceLineEndings("\n"));
            // The width left at Enter comes out as 3, the width of the Batting command run just
            // before.
            Assert.Equal(3, Data(4).Width);
            Assert.Equal(new BattingStyle { Shape = 0, Spacing = 2, Corners = Corners.Butt, Alignment = Alignment.Left, Faces = true }, Data(4).Style);
        }

        [Fact]
        public void TheBattingBetweenComponent()
        {
            Run("Polyline 0,0 10,0 Enter", "Polyline 0,2 10,4 Enter");
            Assert.Contains("Batting: 1\nFaces: 2", Run("Grasshopper BattingBtw 1 2 Enter Enter true Enter Enter").ReplaceLineEndings("\n"));
        }

        [Fact]
        public void BakeMakesEditableBatting()
        {
            Run("Polyline 0,0 10,0 Enter", "Grasshopper Batting 1 2 Enter Enter Enter Enter Enter Enter Bake", "Grasshopper Batting 1 2 Enter Enter Enter Enter Enter Enter Bake");
            // Two bakes of the same inputs, as objects 2 and 3, each get their own set id, so a
            // width change on 2 leaves 3 at width 2.
            Assert.NotEqual(Data(2).SetId, Data(3).SetId);
            Run("BattingWidth 2 Enter 4");
            Assert.Equal((4, 2.0), (Data(2).Width, Data(3).Width));
        }

        [Fact]
        public void InfoAndIcons()
        {
            var info = new BattingGHInfo();
            Assert.Equal(("Batting", "1.2.0"), (info.Name, info.Version));
            Assert.StartsWith("Batting (insulation)", info.Description);
            Assert.All(new[] { info.Icon, new BattingComponent().IconImage, new BattingBetweenComponent().IconImage }, icon => Assert.Equal(24, icon.Width));
        }
    }
}
