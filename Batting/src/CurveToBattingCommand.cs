/*
 * Turns picked curves, which must not already be battings, into battings. After the pick, a single
 * width prompt carries the DeleteInput and style options, and those choices are saved to the
 * plug-in before any batting is built. Each curve then gets its own axis. It is placed either as a
 * replacement for the curve or as a new object with the curve's attributes.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Linq;

namespace Batting {
    public class CurveToBattingCommand : Command {
        public override string EnglishName => "CurveToBatting";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
            var getObj = new GetObject();
            getObj.SetCommandPrompt("Select curves to convert to batting");
            getObj.GeometryFilter = ObjectType.Curve;
            getObj.SetCustomGeometryFilter((obj, geometry, component) => !BattingSet.IsBatting(obj));
            getObj.SubObjectSelect = false;
            getObj.GetMultiple(1, 0);
            if(getObj.CommandResult() != Result.Success) return getObj.CommandResult();

            var plugIn = BattingPlugIn.Instance;
            double width = plugIn.GetWidth(doc);
            var deleteInput = new OptionToggle(plugIn.DeleteInput, "No", "Yes");
            var style = new StyleOptions(plugIn.Style);

            // Align offers the names for closed curves only when every picked curve is closed. A
            // curve that cannot be read counts as open.
            bool closed = getObj.Objects().All(objRef => objRef.Curve()?.IsClosed ?? false);

            Result result = BattingInput.GetWidth(doc, ref width, deleteInput, style, closed);
            if(result != Result.Success) return result;

            plugIn.SetWidth(doc, width);
            plugIn.DeleteInput = deleteInput.CurrentValue;
            plugIn.Style = style.Style;

            RhinoView view = doc.Views.ActiveView;
            Vector3d defaultAxis = view?.ActiveViewport.ConstructionPlane().ZAxis ?? Vector3d.ZAxis;

            foreach(var objRef in getObj.Objects()) {
                var baseCurve = objRef.Curve();
                if(baseCurve == null) continue;
                Plane plane;
                // A planar curve uses its plane's normal. A line, which lies in many planes, or a
                // non-planar curve uses the active construction plane's Z axis, or world Z when
                // there is no view.
                Vector3d axis = baseCurve.IsLinear() || !baseCurve.TryGetPlane(out plane)
                    ? defaultAxis : plane.ZAxis;

                var batting = BattingData.Build(baseCurve, null, width, axis, style.Style);
                BattingInput.Place(doc, objRef.Object(), batting, deleteInput.CurrentValue);
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
