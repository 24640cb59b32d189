/*
 * Sets a new width on selected battings that do not lie between two curves. The first such
 * batting's width is the prompt's default. The chosen width is saved as the plug-in default, and
 * each batting is rebuilt with it.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using System.Linq;

namespace Batting {
    public class BattingWidthCommand : Command {
        public override string EnglishName => "BattingWidth";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode) {
            var battings = BattingInput.GetBattings("Select battings")
                ?.Where(batting => !BattingData.From(batting.Geometry).IsBetween)
                .ToList();
            // Null means the pick was cancelled. An empty list means every pick lay between two
            // curves, and that is reported instead.
            if(battings == null) return Result.Cancel;
            if(battings.Count == 0) {
                RhinoApp.WriteLine("Battings between two curves take their width from the curves.");
                return Result.Nothing;
            }

            double width = BattingData.From(battings[0].Geometry).Width;
            Result result = BattingInput.GetWidth(doc, ref width);
            if(result != Result.Success) return result;

            BattingPlugIn.Instance.SetWidth(doc, width);
            foreach(var batting in battings) {
                BattingSet.Replace(batting, BattingData.From(batting.Geometry).Rebuild(width: width), true);
            }

            doc.Views.Redraw();
            return Result.Success;
        }
    }
}
