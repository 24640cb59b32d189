/*
 * Copies the base curve, and the other curve where there is one, of each selected batting into the
 * document as plain curves. Only those copies are left selected.
 */
using Rhino;
using Rhino.Commands;

namespace Batting {
    public class BattingExtractBaseCommand : Command {
        public override string EnglishName => "BattingExtractBase";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
            var battings = BattingInput.GetBattings("Select battings");
            if(battings == null) return Result.Cancel;

            doc.Objects.UnselectAll();
            foreach(var batting in battings) {
                batting.GripsOn = false;

                var data = BattingData.From(batting.Geometry);
                foreach(var curve in new[] { data.Base, data.Other }) {
                    // Other can be null, and then only the base curve is copied.
                    if(curve == null) continue;
                    doc.Objects.Select(doc.Objects.AddCurve(curve.DuplicateCurve()));
                }
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
