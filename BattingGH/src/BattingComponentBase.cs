/*
 * Shared base for both batting components. Each solve iteration calls Output, which builds the
 * batting and face curves, cuts them against the exclusion curves, and queues a closure holding
 * copies of its inputs. BeforeSolveInstance empties that queue, so after a solution it holds one
 * entry per Output call. Baking replays each closure through BattingData.Build and adds the result
 * to the document through BattingSet.Add. Style and Exclusions read inputs by index, so each
 * subclass passes the indices of its own parameter layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Batting;

namespace BattingGH
{
    public abstract class BattingComponentBase : GH_Component
    {
        /// <summary>
        /// Holds one generator per Output call in the last solution. IsBakeCapable is true only
        /// while this list is non-empty.
        /// </summary>
        private readonly List<Func<List<Curve>>> m_bakes = new();

        protected BattingComponentBase(string name, string nickname, string description)
            : base(name, nickname, description, "Batting", "Batting")
        {
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Batting", "B", "The batting curves",
                GH_ParamAccess.list);
            pManager.AddCurveParameter("Faces", "F",
                "The faces of the insulation layer, if Faces is on",
                GH_ParamAccess.list);
        }

        protected override void BeforeSolveInstance()
        {
            // Cleared before each solution so that baking does not repeat curves from earlier
            // solutions.
            m_bakes.Clear();
            base.BeforeSolveInstance();
        }

        // ------------------------------------------------------------
        //  Shared solve logic
        // ------------------------------------------------------------

        protected static BattingStyle Style(
            IGH_DataAccess da, int shape, int spacing, int faces,
            int corners = -1, int align = -1)
        {
            // These defaults stay in place when an input gives no data.
            double shapeValue = 1.0, spacingValue = 1.0;
            bool facesValue = false;
            int corner = 0, alignment = 0;

            da.GetData(shape, ref shapeValue);
            da.GetData(spacing, ref spacingValue);
            da.GetData(faces, ref facesValue);
            // A negative index means the component has no such input, and the value stays 0.
            if (corners >= 0) da.GetData(corners, ref corner);
            if (align >= 0) da.GetData(align, ref alignment);

            return new BattingStyle
            {
                Shape = shapeValue,
                Spacing = spacingValue,
                Faces = facesValue,
                Corners = Enum.IsDefined(typeof(Corners), corner)
                    ? (Corners)corner : Corners.Fan,
                Alignment = Enum.IsDefined(typeof(Alignment), alignment)
                    ? (Alignment)alignment : Alignment.Centre
            };
        }

        protected static List<Curve> Exclusions(IGH_DataAccess da, int index)
        {
            var raw = new List<Curve>();
            da.GetDataList(index, raw);
            // Null and open curves are dropped without a message, so only closed curves can cut
            // the batting away.
            return raw.Where(curve => curve != null && curve.IsClosed).ToList();
        }

        protected void Output(
            IGH_DataAccess da, Curve baseCurve, Curve other, double width,
            Vector3d axis, BattingStyle style, List<Curve> exclusions)
        {
            // A null second curve selects the single-curve pattern with the given width. Otherwise
            // the pattern spans both curves and the width is not used.
            List<Curve> battings = other is null
                ? BattingPattern.Create(baseCurve, width, axis, style)
                : BattingPattern.CreateBetween(baseCurve, other, axis, style);

            // When there are two curves, the faces are simply copies of the two inputs.
            List<Curve> faces = style.Faces
                ? (other is null
                    ? BattingPattern.Faces(baseCurve, width, axis, style.Alignment)
                    : new List<Curve> { baseCurve.DuplicateCurve(), other.DuplicateCurve() })
                : new List<Curve>();

            // The cut tolerance is the given width, or, between two curves, the thickness
            // BattingPattern.Thickness computes from both curves and the axis.
            double tolerance = other is null
                ? width
                : BattingPattern.Thickness(baseCurve, other, axis);

            // Exclusions can split one curve into several pieces, so SelectMany flattens all
            // pieces into a single output list.
            da.SetDataList(0, battings.SelectMany(curve =>
                BattingPattern.CutOut(curve, exclusions, axis, tolerance)));
            da.SetDataList(1, faces.SelectMany(curve =>
                BattingPattern.CutOut(curve, exclusions, axis, tolerance)));

            // The closure captures its own copies of the curves rather than the input instances.
            Curve bakeBase = baseCurve.DuplicateCurve();
            Curve bakeOther = other?.DuplicateCurve();
            List<Curve> bakeExclusions =
                exclusions.Select(curve => curve.DuplicateCurve()).ToList();

            // The bake rebuilds the geometry from these inputs through BattingData.Build instead
            // of reusing the output curves. Guid.Empty is passed as the last argument.
            m_bakes.Add(() => BattingData.Build(bakeBase, bakeOther, width,
                axis, style, bakeExclusions, Guid.Empty));
        }

        // ------------------------------------------------------------
        //  Baking
        // ------------------------------------------------------------

        public override bool IsBakeCapable => m_bakes.Count > 0;

        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
            => BakeGeometry(doc, null, obj_ids);

        public override void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            foreach (var generate in m_bakes)
            {
                // Each generator gets fresh attributes, either copied from att or the document
                // defaults. ObjectId is reset to Guid.Empty so the attributes carry no fixed
                // object id.
                ObjectAttributes attributes = att?.Duplicate() ?? doc.CreateDefaultAttributes();
                attributes.ObjectId = Guid.Empty;
                // The ids that BattingSet.Add returns are appended to obj_ids, and the views are
                // redrawn once after all generators have run.
                obj_ids.AddRange(BattingSet.Add(doc, generate(), attributes));
            }
            doc.Views.Redraw();
        }

        // ------------------------------------------------------------
        //  Helpers
        // ------------------------------------------------------------

        protected static void NameValues(IGH_Param param, params string[] names)
        {
            // Only integer parameters get names. Any other parameter type is left unchanged.
            if (param is Param_Integer integer)
                for (int i = 0; i < names.Length; i++)
                    integer.AddNamedValue(names[i], i);
        }
    }
}
