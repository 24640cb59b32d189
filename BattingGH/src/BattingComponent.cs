/*
 * Draws batting along a single curve with an explicit width. The width comes from input 1; when
 * that input has no data, it comes from the width the plug-in stores for the active Rhino
 * document, or 1.0 if there is no plug-in instance. A zero or negative width stops the solve with
 * an error. The axis is derived from the curve alone, and all five style inputs, including Corners
 * and Align, are forwarded to the shared Output.
 */
using System;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Batting;

namespace BattingGH
{
    /// <summary>
    /// Batting along a curve. The base class bakes the result.
    /// </summary>
    public class BattingComponent : BattingComponentBase
    {
        public BattingComponent()
            : base("Batting", "Batting",
                "Batting (insulation) symbol along a curve. Bake it to get "
                + "a batting you can edit in Rhino.")
        {
        }

        public override Guid ComponentGuid => new Guid("C4A9E2D7-3B61-4F08-9E5C-7A1D2B8F6E30");
        protected override System.Drawing.Bitmap Icon => Icons.Get("batting");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "C", "The base curve the batting follows",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Width", "W",
                "Thickness of the insulation; the last width used if left empty",
                GH_ParamAccess.item);
            pManager.AddNumberParameter("Shape", "S", "0 = zig-zag, 1 = curved loops",
                GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter("Spacing", "Sp",
                "Distance between the loops, 0.5 to 2; 1 = standard",
                GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter("Corners", "Co", "0 = Fan, 1 = Butt, 2 = Mitre",
                GH_ParamAccess.item, 0);
            pManager.AddIntegerParameter("Align", "A",
                "0 = Centre, 1 = Left (inside a closed curve), 2 = Right (outside)",
                GH_ParamAccess.item, 0);
            pManager.AddBooleanParameter("Faces", "F", "Also draw the two faces of the insulation layer",
                GH_ParamAccess.item, false);
            pManager.AddCurveParameter("Exclusions", "E", "Closed curves to cut the batting away inside",
                GH_ParamAccess.list);

            // Width and Exclusions are optional. The width fallback in SolveInstance can then run,
            // and an unconnected exclusion list yields an empty list.
            pManager[1].Optional = true;
            pManager[7].Optional = true;
            // Named values let these integer inputs show Fan/Butt/Mitre and Centre/Left/Right.
            // Each name's position in the list is its integer value, so "Butt" is 1.
            NameValues(pManager[4], "Fan", "Butt", "Mitre");
            NameValues(pManager[5], "Centre", "Left", "Right");
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            Curve curve = null;
            if (!da.GetData(0, ref curve) || curve is null) return;

            double width = 0;
            // GetData returns false when the optional width has no data, and that triggers the
            // fallback. With no plug-in instance, for example, the width becomes 1.0.
            if (!da.GetData(1, ref width))
                width = BattingPlugIn.Instance?.GetWidth(RhinoDoc.ActiveDoc) ?? 1.0;
            // This check runs after the fallback, so a stored width of zero or less is rejected as
            // well.
            if (width <= 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error,
                    "The width must be greater than zero.");
                return;
            }

            Vector3d axis = BattingPattern.Axis(curve, null, Vector3d.ZAxis);
            // Style receives shape 2, spacing 3, faces 6, corners 4 and align 5. This follows this
            // component's parameter order, not the order of the Style signature.
            Output(da, curve, null, width, axis,
                Style(da, 2, 3, 6, 4, 5), Exclusions(da, 7));
        }
    }
}
