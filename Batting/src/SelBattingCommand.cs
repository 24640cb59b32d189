/*
 * Selects every selectable batting curve in the document. It then reports a count taken after
 * BattingSet.Primaries rather than the raw number of curves.
 */
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using System.Linq;

namespace Batting {
    public class SelBattingCommand : Command {
        public override string EnglishName => "SelBatting";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
            var battings = doc.Objects.GetObjectList(ObjectType.Curve)
                .Where(obj => BattingSet.IsBatting(obj) && obj.IsSelectable(true, false, false, false))
                .ToList();
            foreach(var batting in battings) {
                batting.Select(true);
            }
            int count = BattingSet.Primaries(battings).Count;
            RhinoApp.WriteLine(count == 1 ? "1 batting selected." : $"{count} battings selected.");
            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
