/*
 * Reads the two face curves of an insulation layer and the style inputs, derives a drawing axis
 * from both curves, and passes everything to the shared Output in the base class. The width
 * argument is zero because the layer's thickness comes from the gap between the two faces, not
 * from a number.
 */
using System;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Batting;

namespace BattingGH
{
    /// <summary>
    /// Fill the layer between two curves, following its thickness where it
    /// varies. The base class bakes the result.
    /// </summary>
    public class BattingBetweenComponent : BattingComponentBase
    {
        public BattingBetweenComponent()
            : base("Batting Between", "BattingBtw",
                "Batting filling the layer between two curves, following its "
                + "thickness where it varies. Bake it to get a batting you can edit in Rhino.")
        {
        }

        public override Guid ComponentGuid => new Guid("8F3C6A12-D94E-4B57-A0E1-5C2B7D9E4F81");
        protected override System.Drawing.Bitmap Icon => Icons.Get("between");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Face A", "A", "One face of the insulation layer",
                GH_ParamAccess.item);
            pManager.AddCurveParameter("Face B", "B", "The other face",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Shape", "S", "0 = zig-zag, 1 = curved loops",
                GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Spacing", "Sp",
                "Distance between the loops, 0.5 to 2; 1 = standard",
                GH_ParamAccess.item, 1.0);
            pManager.AddBooleanParameter("Faces", "F", "Also output the two faces",
                GH_ParamAccess.item, false);
            pManager.AddCurveParameter("Exclusions", "E", "Closed curves to cut the batting away inside",
                GH_ParamAccess.list);

            // Only the exclusion list may stay unconnected. Both faces are required, and Shape,
            // Spacing and Faces have defaults.
            pManager[5].Optional = true;
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            Curve curveA = null, curveB = null;
            // If either face is missing, the solve stops with no outputs. The null check below
            // also catches a value that was read but is null.
            if (!da.GetData(0, ref curveA) || !da.GetData(1, ref curveB)) return;
            if (curveA is null || curveB is null) return;

            Vector3d axis = BattingPattern.Axis(curveA, curveB, Vector3d.ZAxis);
            // Indices 2, 3 and 4 are Shape, Spacing and Faces. No Corners or Align index is
            // passed, so Style skips reading them and uses its fallback value 0 for both.
            Output(da, curveA, curveB, 0, axis,
                Style(da, 2, 3, 4), Exclusions(da, 5));
        }
    }
}
