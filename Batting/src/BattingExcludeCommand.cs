/*
 * Cuts closed curves out of selected battings, or removes every cut-out when Clear is chosen. For
 * each batting, the picked curves are projected onto the plane through the start of its base
 * curve, normal to its axis. They are added to the exclusions the batting already has, and the
 * batting is rebuilt with the combined list.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System.Linq;

namespace Batting {
    public class BattingExcludeCommand : Command {
        public override string EnglishName => "BattingExclude";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
            var battings = BattingInput.GetBattings("Select battings");
            if(battings == null) return Result.Cancel;

            var getObj = new GetObject();
            getObj.SetCommandPrompt("Select closed curves to cut out of the batting");
            getObj.GeometryFilter = ObjectType.Curve;
            getObj.GeometryAttributeFilter = GeometryAttributeFilter.ClosedCurve;
            getObj.SetCustomGeometryFilter((obj, geometry, component) => !BattingSet.IsBatting(obj));
            getObj.SubObjectSelect = false;
            getObj.EnablePreSelect(false, true);
            int clearIndex = getObj.AddOption("Clear");
            // Choosing Clear ends the pick at once, and every batting is then rebuilt with an
            // empty exclusion list.
            bool clear = getObj.GetMultiple(1, 0) == GetResult.Option && getObj.OptionIndex() == clearIndex;
            // Without Clear, the command goes on only if curves were picked successfully.
            if(!clear && getObj.CommandResult() != Result.Success) return getObj.CommandResult();

            foreach(var batting in battings) {
                var data = BattingData.From(batting.Geometry);
                var exclude = new List<Curve>();
                if(!clear) {
                    var plane = new Plane(data.Base.PointAtStart, data.Axis);
                    exclude.AddRange(data.Exclusions);
                    exclude.AddRange(getObj.Objects().Select(objRef => Curve.ProjectToPlane(objRef.Curve(), plane)));
                }
                BattingSet.Replace(batting, data.Rebuild(exclusions: exclude), true);
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
