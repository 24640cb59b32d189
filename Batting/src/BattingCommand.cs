/*
 * Draws a batting point by point. Each pass builds a fresh GetPoint with a Width option, the style
 * options, Close once three points exist and Undo once one point exists. After the first point it
 * also previews the pattern along the points picked so far plus the cursor. The first point fixes
 * the axis to that view's construction plane. The loop ends on Enter (with at least two points) or
 * on Close. Width and style are then saved to the plug-in, and the polyline is built into a new
 * batting.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;

namespace Batting {
    public class BattingCommand : Command {
        public override string EnglishName => "Batting";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
            var plugIn = BattingPlugIn.Instance;

            double width = plugIn.GetWidth(doc);
            var style = new StyleOptions(plugIn.Style);

            RhinoView view = doc.Views.ActiveView;
            Vector3d axis = view?.ActiveViewport.ConstructionPlane().ZAxis ?? Vector3d.ZAxis;

            List<Point3d> points = new List<Point3d>();
            bool close = false;
            GetResult result;

            while(true) {
                var getPoint = new GetPoint();
                getPoint.SetCommandPrompt(points.Count == 0 
                    ? "Start of batting"
                    : "Next point of batting. Press Enter when done");
                int widthIndex = getPoint.AddOption("Width", BattingInput.Format(width));
                style.AddTo(getPoint);
                // An index of -1 marks an option that is not shown, so it can never equal
                // OptionIndex.
                int closeIndex = points.Count >= 3 ? getPoint.AddOption("Close") : -1;
                int undoIndex = points.Count >= 1 ? getPoint.AddOption("Undo") : -1;

                if(points.Count > 0) {
                    getPoint.SetBasePoint(points[points.Count - 1], true);
                    getPoint.DrawLineFromPoint(points[points.Count - 1], true);
                    // The handler reads points, width and style when it runs, so the preview
                    // always uses the current values plus the cursor point.
                    getPoint.DynamicDraw += (sender, e) => {
                        var preview = new List<Point3d>(points);
                        preview.Add(e.CurrentPoint);
                        foreach(var c in BattingInput.Preview(new PolylineCurve(preview), width, axis, style.Style)) {
                            e.Display.DrawCurve(c, Rhino.ApplicationSettings.AppearanceSettings.FeedbackColor);
                        }
                    };
                }

                // Enter finishes the batting only once two points exist, which is enough for one
                // segment.
                getPoint.AcceptNothing(points.Count >= 2);

                result = getPoint.Get();
                if(result == GetResult.Point) {
                    Point3d point = getPoint.Point();
                    if(points.Count == 0) {
                        axis = getPoint.View().ActiveViewport.ConstructionPlane().ZAxis;
                    } else if(point.DistanceTo(points[points.Count - 1]) <= doc.ModelAbsoluteTolerance) {
                        continue;
                    }
                    points.Add(point);
                } else if(result == GetResult.Option) {
                    int option = getPoint.OptionIndex();
                    // Handle stores the Corners and Align list choices itself. Shape, Spacing and
                    // Faces are updated through their option objects, so that branch needs nothing
                    // more.
                    if(style.Handle(getPoint)) {
                    } else if(option == widthIndex) {
                        // A cancelled width prompt cancels the whole command.
                        Result r = BattingInput.GetWidth(doc, ref width);
                        if(r == Result.Success) continue;
                        return r;
                    } else if(option == closeIndex) {
                        close = true;
                        break;
                    } else if(option == undoIndex) {
                        points.RemoveAt(points.Count - 1);
                    }
                } else {
                    break;
                }
            }

            if(close) {
                // Closing appends the first point again, so picks A, B and C give the polyline
                // A-B-C-A.
                points.Add(points[0]);
            } else if(result != GetResult.Nothing) {
                return Result.Cancel;
            }

            plugIn.SetWidth(doc, width);
            plugIn.Style = style.Style;

            BattingSet.Add(doc, BattingData.Build(new PolylineCurve(points), null, width, axis, style.Style), null);
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
