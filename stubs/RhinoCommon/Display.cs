// Stand-in for RhinoCommon's display and grips, which cannot be had here. Nothing is shown on
// a screen: a pipeline keeps what was drawn, for the stand-in application's ViewCapture.
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.Display
{
    /// <summary>
    /// Drawing is kept rather than shown: a redraw fills a DisplayPipeline with point lists from
    /// the enabled conduits and the grips. Grips come from registered enablers or, for curves, from
    /// their control points.
    /// </summary>
    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
        // What the last redraw drew.
        internal DisplayPipeline Drawn { get; set; } = new DisplayPipeline();
    }

    public class RhinoViewport
    {
        /// <summary>
        /// Always the world XY plane at the origin, whereas RhinoCommon gives the viewport's own
        /// construction plane.
        /// </summary>
        public Plane ConstructionPlane() => new Plane(new Point3d(), Vector3d.ZAxis);
    }

    public class DisplayConduit
    {
        internal static readonly List<DisplayConduit> Shown = [];

        public bool Enabled
        {
            get => Shown.Contains(this);
            set { Shown.Remove(this); if (value) Shown.Add(this); }
        }

        protected virtual void PostDrawObjects(DrawEventArgs e) { }
        internal void Draw(DrawEventArgs e) => PostDrawObjects(e);
    }

    public class DrawEventArgs : EventArgs
    {
        internal DrawEventArgs(RhinoDoc doc, DisplayPipeline display) { RhinoDoc = doc; Display = display; }
        public RhinoDoc RhinoDoc { get; }
        public DisplayPipeline Display { get; }
    }

    /// <summary>One drawn line: its points, colour, dash pattern (0 for solid) and whether it closes.</summary>
    internal record Drawing(Point3d[] Points, Color Color, int Pattern, bool Close);

    public class DisplayPipeline
    {
        internal readonly List<Drawing> Items = [];

        public void DrawCurve(Curve curve, Color color) =>
            Items.Add(new Drawing(curve.DivideByCount(Math.Max(64, 8 * curve.SpanCount), true)?.Select(curve.PointAt).ToArray()
                ?? [curve.PointAtStart, curve.PointAtEnd], color, 0, false));

        /// <summary>
        /// Thickness is ignored and not kept, unlike RhinoCommon, which draws at that width.
        /// </summary>
        public void DrawPatternedPolyline(IEnumerable<Point3d> points, Color color, int pattern, int thickness, bool close) =>
            Items.Add(new Drawing(points.ToArray(), color, pattern, close));
    }

    public class GripsDrawEventArgs : DrawEventArgs
    {
        internal GripsDrawEventArgs(RhinoDoc doc, DisplayPipeline display) : base(doc, display) { }
        public bool DrawDynamicStuff => true;
        public Color GripColor => Color.Black;

        public void DrawControlPolygonLine(Point3d start, Point3d end, int startStatus, int endStatus) =>
            Display.Items.Add(new Drawing([start, end], GripColor, 0, false));
    }
}

namespace Rhino.DocObjects.Custom
{
    using Rhino.Display;

    public delegate void TurnOnGripsEventHandler(RhinoObject rhObj);

    public class CustomGripObject : GripObject
    {
        private Point3d m_original;

        // Setting where the grip started also puts it there.
        public Point3d OriginalLocation
        {
            get => m_original;
            set { m_original = value; CurrentLocation = value; }
        }

        public virtual string ShortDescription(bool plural) => plural ? "points" : "point";
    }

    public class CustomObjectGrips
    {
        private static readonly List<TurnOnGripsEventHandler> s_enablers = [];
        internal readonly List<CustomGripObject> Items = [];

        public RhinoObject OwnerObject { get; internal set; }
        public bool GripsMoved => Items.Any(grip => grip.CurrentLocation.DistanceTo(grip.OriginalLocation) > 0);

        public void AddGrip(CustomGripObject grip) => Items.Add(grip);
        public CustomGripObject Grip(int index) => Items[index];

        public static void RegisterGripsEnabler(TurnOnGripsEventHandler enabler, Type customGripsType)
        {
            if (!s_enablers.Contains(enabler)) s_enablers.Add(enabler);
        }

        protected virtual GeometryBase NewGeometry() => null;

        // Each grip is drawn as a short closed square around its point.
        protected virtual void OnDraw(GripsDrawEventArgs args)
        {
            foreach (var grip in Items)
            {
                var p = grip.CurrentLocation;
                const double s = 0.05;
                args.Display.DrawPatternedPolyline([p + new Vector3d(-s, -s, 0), p + new Vector3d(s, -s, 0), p + new Vector3d(s, s, 0), p + new Vector3d(-s, s, 0)],
                    args.GripColor, 0, 1, true);
            }
        }

        internal static void TurnOn(RhinoObject obj) { foreach (var enabler in s_enablers.ToList()) enabler(obj); }
        internal GeometryBase Build() => NewGeometry();
        internal void Draw(GripsDrawEventArgs args) => OnDraw(args);
    }

    // A curve's own grips, one per control point, for curves that no enabler serves.
    internal class CurveGrips : CustomObjectGrips
    {
        private readonly Curve m_curve;

        public CurveGrips(Curve curve)
        {
            m_curve = curve;
            var nurbs = curve.ToNurbsCurve();
            for (int i = 0; i < nurbs.Points.Count; i++) AddGrip(new CustomGripObject { OriginalLocation = nurbs.Points[i].Location });
        }

        protected override GeometryBase NewGeometry()
        {
            var nurbs = m_curve.ToNurbsCurve();
            for (int i = 0; i < nurbs.Points.Count; i++) nurbs.Points.SetPoint(i, Grip(i).CurrentLocation, nurbs.Points[i].Weight);
            return m_curve is PolylineCurve && nurbs.TryGetPolyline(out var polyline) ? new PolylineCurve(polyline) : nurbs;
        }
    }
}
