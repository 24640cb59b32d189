/*
 * Copies the style, and where possible the width, of one batting onto other selected battings. The
 * source is picked after the targets and reduced to its primary. If the source is among the
 * targets, it is skipped. Each target is rebuilt from its own data with the source's style.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Linq;

namespace Batting {
    public class BattingMatchCommand : Command {
        public override string EnglishName => "BattingMatch";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
            var battings = BattingInput.GetBattings("Select battings to change");
            if(battings == null) return Result.Cancel;

            var getObj = new GetObject();
            getObj.SetCommandPrompt("Select the batting to match");
            getObj.GeometryFilter = ObjectType.Curve;
            getObj.SetCustomGeometryFilter((obj, geometry, component) => BattingSet.IsBatting(obj));
            getObj.SubObjectSelect = false;
            getObj.EnablePreSelect(false, true);
            getObj.DeselectAllBeforePostSelect = false;
            if(getObj.Get() != GetResult.Object) return Result.Cancel;

            var source = BattingSet.Primary(getObj.Object(0).Object());
            if(source == null) return Result.Cancel;
            var data = BattingData.From(source.Geometry);

            foreach(var target in battings.Where(target => target.Id != source.Id)) {
                var targetData = BattingData.From(target.Geometry);
                // Width is passed only when neither the source nor the target lies between two
                // curves, since such a batting's width follows from those curves. Otherwise null
                // is passed.
                double? width = data.IsBetween || targetData.IsBetween ? null : data.Width;
                BattingSet.Replace(target, targetData.Rebuild(
                    width: width,
                    style: data.Style), true);
            }

            doc.Objects.UnselectAll();
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
