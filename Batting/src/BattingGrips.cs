using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Batting
{
    // Grips for batting: one per control point of the base and of the other
    // curve. Moving them rebuilds the whole set from the edited curves.
    public class BattingGrips : CustomObjectGrips
    {
        // One face (base or partner) is its curve as given, together with the
        // run of this set's grips that make its control points, in that
        // order.
        private class Face
        {
            public Face(Curve curve, int first)
            {
                // Copied so that moving grips never changes the stored data.
                Curve = curve.DuplicateCurve();
                Nurbs = Curve.ToNurbsCurve();
                First = first;
                Count = BattingGrips.Count(Curve);
            }

            public Curve Curve { get; }
            public NurbsCurve Nurbs { get; }
            public int First { get; }
            public int Count { get; }
        }

        /// <summary>
        /// m_other is null for batting off a single curve.
        /// </summary>
        private readonly Face m_base, m_other;
        private readonly double m_width;
        private readonly Vector3d m_axis;
        private readonly BattingStyle m_style;
        private readonly List<Curve> m_exclusions;
        private readonly Guid m_setId;

        private BattingGrips(BattingData data)
        {
            m_base = new Face(data.Base, 0);
            // The other curve's grips follow the base's.
            if (data.Other != null) m_other = new Face(data.Other, m_base.Count);
            m_width = data.Width;
            m_axis = data.Axis;
            m_style = data.Style;
            m_exclusions = data.Exclusions.Select(curve => curve.DuplicateCurve()).ToList();
            m_setId = data.SetId;

            // Grips are added base first, then the other curve, matching each face's First index.
            foreach (var face in new[] { m_base, m_other })
                if (face != null)
                    for (int i = 0; i < face.Count; i++)
                        AddGrip(new BattingGrip { OriginalLocation = face.Nurbs.Points[i].Location });
        }

        // One per control point - a closed curve's repeated points get no
        // grips of their own.
        public static int Count(BattingData data) => Count(data.Base) + (data.Other == null ? 0 : Count(data.Other));
        public static int Count(Curve curve)
        {
            var nurbs = curve as NurbsCurve ?? curve.ToNurbsCurve();
            int count = nurbs.Points.Count;
            // For example, a closed periodic curve of degree 3 with 7 points has 4 grips. A closed
            // curve that is not periodic repeats its first point once at the end.
            if (nurbs.IsClosed) count -= nurbs.IsPeriodic ? nurbs.Degree : 1;
            return count;
        }

        public static void TurnOn(RhinoObject obj)
        {
            var data = BattingData.From(obj.Geometry);
            if (data?.Base == null) return;
            obj.EnableCustomGrips(new BattingGrips(data));
            // Keep the guide drawn while the grips are on.
            BattingDisplay.Track(obj);
        }

        // The curve as the grips were left.
        private Curve Edited(Face face)
        {
            var nurbs = (NurbsCurve)face.Nurbs.Duplicate();
            for (int i = 0; i < nurbs.Points.Count; i++)
            {
                // The % comes before the +, so the repeated points of a closed curve take the grip
                // of the point they repeat. In the periodic example, point 4 uses grip First + 0.
                var point = Grip(face.First + i % face.Count).CurrentLocation;
                // Only the position changes, and each point keeps its weight.
                var weight = nurbs.Points[i].Weight;
                nurbs.Points.SetPoint(i, point, weight);
            }

            // Lines and polylines stay polylines.
            return face.Curve is PolylineCurve or LineCurve && nurbs.TryGetPolyline(out var polyline) ?
                new PolylineCurve(polyline) : nurbs;
        }

        // The set as the grips would make it.
        private List<Curve> Build(bool preview = false) =>
            BattingData.Build(Edited(m_base), m_other == null ? null : Edited(m_other),
                // Between two faces the distance across is what's made, so a
                // moved face rethickens the pieces to match it.
                m_width, m_axis, m_style, m_exclusions, m_setId, preview);

        // The first curve replaces the object; the rest of the set is
        // replaced alongside it.
        protected override GeometryBase NewGeometry()
        {
            // Null means the grips were not moved, so the object is not replaced.
            if (!GripsMoved) return null;
            var curves = Build();
            // The other pieces are replaced first, and the returned first curve replaces the owner
            // itself.
            if (OwnerObject != null) BattingSet.Replace(OwnerObject, curves, false);
            return curves[0];
        }

        protected override void OnDraw(GripsDrawEventArgs args)
        {
            if (args.DrawDynamicStuff)
            {
                // The base and any partner as they've been moved, and the
                // batting that would come of them.
                if (GripsMoved)
                {
                    args.Display.DrawCurve(Edited(m_base), args.GripColor);
                    if (m_other != null) args.Display.DrawCurve(Edited(m_other), args.GripColor);
                    foreach (var curve in Build(preview: true)) args.Display.DrawCurve(curve, args.GripColor);
                }

                // And each curved face's own control polygon.
                foreach (var face in new[] { m_base, m_other })
                {
                    if (face == null || face.Curve is PolylineCurve or LineCurve) continue;
                    // A closed curve gets one more line, which joins its last grip back to the
                    // first.
                    for (int i = 0, lines = face.Nurbs.IsClosed ? face.Count : face.Count - 1; i < lines; i++)
                    {
                        int from = face.First + i;
                        // The % brings the closing line back to the face's first grip.
                        int to = face.First + (i + 1) % face.Count;
                        args.DrawControlPolygonLine(
                            Grip(from).CurrentLocation, Grip(to).CurrentLocation, from, to);
                    }
                }
            }
            // The base call draws the grips themselves.
            base.OnDraw(args);
        }
    }

    public class BattingGrip : CustomGripObject
    {
        public override string ShortDescription(bool plural) => plural ? "batting points" : "batting point";
    }
}
