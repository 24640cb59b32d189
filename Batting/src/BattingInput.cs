/*
 * Holds the prompts and helpers that the batting commands share: picking existing battings, asking
 * for a width, previewing a pattern and placing a result. GetWidth returns its value through a ref
 * parameter and leaves it unchanged on Enter or cancel, so callers pass in the current width as
 * the default.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Batting {
    static class BattingInput {
        /// <summary>
        /// Invariant culture with up to four decimals gives the same label on every system. For
        /// example, 12.5 shows as 12.5 and 0.123456 shows as 0.1235.
        /// </summary>
        public static string Format(double width) =>
            width.ToString("0.####", CultureInfo.InvariantCulture);

        public static IEnumerable<Curve> Preview(Curve baseCurve, double width, Vector3d axis, BattingStyle style) {
            var pattern = BattingPattern.Create(baseCurve, width, axis, style);
            // With Faces on, the face curves are appended after the pattern curves.
            return style.Faces ? pattern.Concat(BattingPattern.Faces(baseCurve, width, axis, style.Alignment)) : pattern;
        }

        public static void Place(RhinoDoc doc, RhinoObject input, List<Curve> batting, bool replace) {
            if(replace) {
                BattingSet.Replace(input, batting, true);
            } else {
                // The copied attributes get an empty ObjectId so the document assigns a new id
                // instead of reusing the input's. The input object stays in place.
                var attributes = input.Attributes.Duplicate();
                attributes.ObjectId = System.Guid.Empty;
                BattingSet.Add(doc, batting, attributes);
            }
        }

        public static List<RhinoObject> GetBattings(string prompt = "Select battings") {
            var getObj = new GetObject();
            getObj.SetCommandPrompt(prompt);
            getObj.GeometryFilter = ObjectType.Curve;
            getObj.SetCustomGeometryFilter((obj, geometry, component) => BattingSet.IsBatting(obj));
            getObj.SubObjectSelect = false;
            getObj.GetMultiple(1, 0);
            if(getObj.CommandResult() != Result.Success) return null;
            // The picks are passed through BattingSet.Primaries, and an empty result comes back as
            // null, so callers only need to check for null.
            var battings = BattingSet.Primaries(getObj.Objects().Select(objRef => objRef.Object()));
            return battings.Count > 0 ? battings : null;
        }

        public static Result GetWidth(RhinoDoc doc, ref double width, OptionToggle deleteInput = null, StyleOptions style = null, bool closed = false) {
            while(true) {
                var getPoint = new GetPoint();
                getPoint.SetCommandPrompt("Batting width");
                getPoint.SetDefaultNumber(width);
                // Zero is refused here, and the check below also rejects any value at or below
                // model tolerance. For example, 0.0005 is rejected with a tolerance of 0.001.
                getPoint.AcceptNumber(true, false);
                // Enter keeps the width passed in and counts as success.
                getPoint.AcceptNothing(true);
                style?.AddTo(getPoint, false, closed);
                if(deleteInput != null) getPoint.AddOptionToggle("DeleteInput", ref deleteInput);

                switch(getPoint.Get()) {
                    case GetResult.Option:
                        // Any option, including the DeleteInput toggle, loops back to ask for the
                        // width again.
                        style?.Handle(getPoint);
                        continue;
                    case GetResult.Nothing:
                        return Result.Success;
                    case GetResult.Number:
                        if(getPoint.Number() > doc.ModelAbsoluteTolerance) {
                            width = getPoint.Number();
                            return Result.Success;
                        }
                        RhinoApp.WriteLine("The width must be greater than zero.");
                        continue;
                }
                // Anything other than a point at this stage cancels.
                if(getPoint.Result() != GetResult.Point) return Result.Cancel;

                var startPoint = getPoint.Point();
                var getSecondPoint = new GetPoint();
                getSecondPoint.SetCommandPrompt("Second point of width");
                getSecondPoint.SetBasePoint(startPoint, true);
                getSecondPoint.DrawLineFromPoint(startPoint, true);
                if(getSecondPoint.Get() != GetResult.Point) return Result.Cancel;

                var distance = startPoint.DistanceTo(getSecondPoint.Point());
                // Two points closer than tolerance set no width, and the prompt starts over.
                if(distance > doc.ModelAbsoluteTolerance) {
                    width = distance;
                    return Result.Success;
                }
            }
        }
    }
}
