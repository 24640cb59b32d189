/*
 * Creates a batting that fills the gap between two picked curves, which must not already be
 * battings. The prompt repeats until exactly two curves are picked, and the Style and DeleteInput
 * options can be changed while it waits. Those choices are then saved to the plug-in. The batting
 * is built from both curves along an axis that BattingPattern.Axis derives from them and the
 * active construction plane's Z axis, and it is placed using the first curve's object.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Batting {
    public class BattingBetweenCommand : Command {
        public override string EnglishName => "BattingBetween";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
            var plugIn = BattingPlugIn.Instance;

            var style = new StyleOptions(plugIn.Style);
            var deleteInput = new OptionToggle(plugIn.DeleteInput, "No", "Yes");

            var getObj = new GetObject();
            getObj.SetCommandPrompt("Select the two faces of the insulation layer");
            getObj.GeometryFilter = ObjectType.Curve;
            getObj.SetCustomGeometryFilter((obj, geometry, component) => !BattingSet.IsBatting(obj));
            getObj.SubObjectSelect = false;
            getObj.EnableClearObjectsOnEntry(false);
            getObj.EnableUnselectObjectsOnExit(false);
            getObj.DeselectAllBeforePostSelect = false;

            GetResult result;
            while(true) {
                // Options are cleared and added again on each pass, so the prompt shows the values
                // that style.Handle has just changed.
                getObj.ClearCommandOptions();
                style.AddTo(getObj, true);
                getObj.AddOptionToggle("DeleteInput", ref deleteInput);
                result = getObj.GetMultiple(2, 2);
                if(result != GetResult.Option) break;
                style.Handle(getObj);
                // After an option is chosen, preselection is turned off so that the next pass
                // waits for picks instead of returning at once with objects that are already
                // selected.
                getObj.EnablePreSelect(false, true);
            }

            if(result != GetResult.Object) return Result.Cancel;

            var firstCurve = getObj.Object(0).Curve();
            var secondCurve = getObj.Object(1).Curve();
            if(firstCurve == null || secondCurve == null) return Result.Failure;

            plugIn.Style = style.Style;
            plugIn.DeleteInput = deleteInput.CurrentValue;

            RhinoView view = doc.Views.ActiveView;
            // Without an active view, the world Z axis is used.
            Vector3d axis = view?.ActiveViewport.ConstructionPlane().ZAxis ?? Vector3d.ZAxis;

            var batting = BattingData.Build(firstCurve, secondCurve, 0, BattingPattern.Axis(firstCurve, secondCurve, axis), style.Style);
            // Place replaces or copies only the first curve's object, so the second curve is
            // deleted here, and only when DeleteInput is on.
            BattingInput.Place(doc, getObj.Object(0).Object(), batting, deleteInput.CurrentValue);
            if(deleteInput.CurrentValue) doc.Objects.Delete(getObj.Object(1).Object(), true);

            doc.Objects.UnselectAll();
            doc.Views.Redraw();

            return Result.Success;
        }
    }
}
