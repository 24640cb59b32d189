using Eto.Forms;
using Rhino;
using Rhino.ApplicationSettings;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Batting
{
    // The dashed guide drawn over batting that is selected or has its grips
    // on - its base, the other curve if there is one and its exclusions - in
    // the feedback colour.
    // Runtime only: never written to the document.
    internal class BattingDisplay : DisplayConduit
    {
        // Eight pixels on, eight off.
        private const int Dashes = 0xFF00FF;

        /// <summary>
        /// This is static, so one list of ids serves every conduit instance. Entries are removed
        /// only while drawing.
        /// </summary>
        private static readonly HashSet<Guid> s_shown = [];

        // At most one fix is queued at a time.
        private bool m_fixQueued;

        // Starts drawing the guide for this object. It is dropped again once
        // the object is gone, deselected with its grips off, or no longer
        // carries batting.
        public static void Track(RhinoObject primary)
        {
            s_shown.Add(primary.Id);
        }

        protected override void PostDrawObjects(DrawEventArgs e)
        {
            var doc = e.RhinoDoc;
            if (doc == null || s_shown.Count == 0) return;
            var color = AppearanceSettings.FeedbackColor;
            // A copy is walked because entries are removed inside the loop.
            foreach (var id in s_shown.ToList())
            {
                var obj = doc.Objects.FindId(id);
                var data = obj == null ? null : BattingData.From(obj.Geometry);
                // An object stays tracked while its grips are on or while it is selected. A
                // missing object, or data with no base, drops it.
                if (obj == null || data?.Base == null || !obj.GripsOn && obj.IsSelected(false) == 0)
                {
                    // Not shown any more, or undone.
                    s_shown.Remove(id);
                    continue;
                }
                e.Display.DrawPatternedPolyline(Points(data.Base), color, Dashes, 2, data.Base.IsClosed);
                // Only then are there two faces to see.
                if (data.Other != null) e.Display.DrawPatternedPolyline(Points(data.Other), color, Dashes, 2, data.Other.IsClosed);
                foreach (var exclusion in data.Exclusions)
                    e.Display.DrawPatternedPolyline(Points(exclusion), color, Dashes, 1, true);

                // Grips are not changed while drawing, so the fix is sent to run later.
                if (NeedsFixing(obj, data)) QueueFix(doc);
            }
        }

        // Either the object's grips don't match its control points, or its
        // pieces have their grips on as well.
        private static bool NeedsFixing(RhinoObject obj, BattingData data) =>
            (obj.GripsOn && (obj.GetGrips()?.Length ?? 0) != BattingGrips.Count(data))
            || BattingSet.Pieces(obj).Any(piece => piece.GripsOn);

        private void QueueFix(RhinoDoc doc)
        {
            if (m_fixQueued) return;
            m_fixQueued = true;
            // This runs later on the UI thread, after the draw is done.
            Application.Instance.AsyncInvoke(() =>
            {
                // The flag is cleared before the work, so a later draw can queue another fix.
                m_fixQueued = false;
                foreach (var id in s_shown.ToList())
                {
                    // Re-found, not taken from the queue: an undo since this ran
                    // could have removed it.
                    var obj = doc.Objects.FindId(id);
                    var data = obj == null ? null : BattingData.From(obj.Geometry);
                    if (obj == null) continue;

                    if (data?.Base != null && NeedsFixing(obj, data))
                    {
                        // The pieces' grips go off first.
                        foreach (var piece in BattingSet.Pieces(obj)) piece.GripsOn = false;
                        // Then the object's own are rebuilt from its curves.
                        if (obj.GripsOn)
                        {
                            // Turning the grips off and on again rebuilds them from the current
                            // curves, which brings the count back into step.
                            obj.GripsOn = false;
                            BattingGrips.TurnOn(obj);
                        }
                    }
                }
                doc.Views.Redraw();
            });
        }

        internal static IEnumerable<Point3d> Points(Curve curve)
        {
            // A polyline is drawn at its own points, which is exact.
            if (curve.TryGetPolyline(out var polyline)) return polyline;
            // For example, 3 spans give 32 samples, so 64 are used; 10 spans give 88. If the
            // division fails, only the two end points are drawn.
            return curve.DivideByCount(Math.Max(64, 8 * (curve.SpanCount + 1)), true)?.Select(curve.PointAt)
                ?? [curve.PointAtStart, curve.PointAtEnd];
        }
    }
}
