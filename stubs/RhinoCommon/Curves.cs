// Stand-in for RhinoCommon's geometry base and curves, which cannot be had here: polyline
// curves and NURBS curves (rational, clamped or periodic), evaluated for real.
using Rhino.DocObjects.Custom;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public class Polyline : List<Point3d>
    {
        public Polyline() { }
        public Polyline(IEnumerable<Point3d> points) : base(points) { }
    }

    public abstract class GeometryBase
    {
        public UserDataList UserData { get; private set; } = new UserDataList();

        public bool Transform(Transform transform)
        {
            ApplyTransform(transform);
            foreach (var data in UserData.Items) data.Transformed(transform);
            return true;
        }

        public GeometryBase Duplicate()
        {
            var copy = (GeometryBase)MemberwiseClone();
            copy.CopyFields();
            copy.UserData = new UserDataList();
            foreach (var data in UserData.Items)
            {
                var duplicate = (UserData)Activator.CreateInstance(data.GetType(), true);
                duplicate.Duplicated(data);
                copy.UserData.Add(duplicate);
            }
            return copy;
        }

        internal abstract void ApplyTransform(Transform transform);
        // Gives a memberwise copy lists of its own.
        internal abstract void CopyFields();
    }

    public abstract class Curve : GeometryBase
    {
        internal abstract double Start { get; }
        internal abstract double End { get; }
        // Points that hold the whole curve in their hull: the vertices or control points.
        internal abstract IReadOnlyList<Point3d> Hull { get; }
        // Parameters close enough together that straight lines between them follow the curve.
        internal abstract IEnumerable<double> Samples();

        public abstract Point3d PointAt(double t);
        public abstract int SpanCount { get; }
        public abstract NurbsCurve ToNurbsCurve();

        public Curve DuplicateCurve() => (Curve)Duplicate();
        public Point3d PointAtStart => PointAt(Start);
        public Point3d PointAtEnd => PointAt(End);
        public bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) < 1e-9 && Samples().Skip(2).Any();

        public virtual bool TryGetPolyline(out Polyline polyline)
        {
            polyline = null;
            return false;
        }

        public bool IsLinear()
        {
            var points = Samples().Select(PointAt).ToList();
            var line = points[^1] - points[0];
            if (line.Length == 0) return false;
            return points.All(p => Vector3d.CrossProduct(p - points[0], line).Length <= 1e-9 * line.Length * Math.Max(1, line.Length));
        }

        public bool TryGetPlane(out Plane plane)
        {
            plane = default;
            var points = Hull;
            var origin = points[0];
            var far = points.OrderByDescending(p => p.DistanceTo(origin)).First();
            var normal = points.Select(p => Vector3d.CrossProduct(far - origin, p - origin)).OrderByDescending(v => v.Length).First();
            double size = far.DistanceTo(origin);
            if (normal.Length <= 1e-9 * size * size || !normal.Unitize()) return false;
            if (points.Any(p => Math.Abs((p - origin) * normal) > 1e-9 * Math.Max(1, size))) return false;
            // The normal is turned so that the curve runs anticlockwise about it, as Newell's sum says.
            var turning = points.Zip(points.Skip(1).Append(points[0]), (p, q) => Vector3d.CrossProduct(p - origin, q - origin)).Aggregate(new Vector3d(), (a, b) => a + b);
            plane = new Plane(origin, turning * normal < 0 ? -normal : normal);
            return true;
        }

        // Parameters at equal lengths along the curve, found from the lengths between samples.
        public double[] DivideByCount(int segments, bool includeEnds)
        {
            var samples = Samples().ToList();
            var lengths = new List<double> { 0 };
            for (int i = 1; i < samples.Count; i++) lengths.Add(lengths[^1] + PointAt(samples[i]).DistanceTo(PointAt(samples[i - 1])));
            if (segments < 1 || lengths[^1] == 0) return null;
            var result = new List<double>();
            for (int k = includeEnds ? 0 : 1, j = 1; k <= (includeEnds ? segments : segments - 1); k++)
            {
                double length = lengths[^1] * k / segments;
                while (j < samples.Count - 1 && lengths[j] < length) j++;
                double span = lengths[j] - lengths[j - 1];
                result.Add(samples[j - 1] + (span == 0 ? 0 : (length - lengths[j - 1]) / span) * (samples[j] - samples[j - 1]));
            }
            return result.ToArray();
        }

        public static Curve ProjectToPlane(Curve curve, Plane plane)
        {
            var projected = curve.DuplicateCurve();
            projected.Transform(Geometry.Transform.PlanarProjection(plane));
            return projected;
        }
    }

    public class PolylineCurve : Curve
    {
        private List<Point3d> m_points;

        public PolylineCurve(IEnumerable<Point3d> points) { m_points = points.ToList(); }

        internal override double Start => 0;
        internal override double End => Math.Max(0, m_points.Count - 1);
        internal override IReadOnlyList<Point3d> Hull => m_points;
        internal override IEnumerable<double> Samples() => Enumerable.Range(0, m_points.Count).Select(i => (double)i);
        public override int SpanCount => Math.Max(0, m_points.Count - 1);

        public override Point3d PointAt(double t)
        {
            int i = Math.Clamp((int)Math.Floor(t), 0, Math.Max(0, m_points.Count - 2));
            if (m_points.Count < 2) return m_points[0];
            return m_points[i] + (m_points[i + 1] - m_points[i]) * (t - i);
        }

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = new Polyline(m_points);
            return true;
        }

        public override NurbsCurve ToNurbsCurve() => NurbsCurve.Create(false, 1, m_points);

        internal override void ApplyTransform(Transform transform) => m_points = m_points.Select(transform.Apply).ToList();
        internal override void CopyFields() => m_points = m_points.ToList();
    }

    /// <summary>Only told apart with <c>is</c>; the stand-in makes none of its own.</summary>
    public class LineCurve : PolylineCurve
    {
        internal LineCurve(Point3d from, Point3d to) : base([from, to]) { }
    }

    public class ControlPoint
    {
        internal ControlPoint(Point3d location, double weight) { Location = location; Weight = weight; }
        public Point3d Location { get; }
        public double Weight { get; }
    }

    public class NurbsCurvePointList
    {
        internal List<ControlPoint> Items = [];
        public int Count => Items.Count;
        public ControlPoint this[int index] => Items[index];

        public bool SetPoint(int index, Point3d point, double weight)
        {
            Items[index] = new ControlPoint(point, weight);
            return true;
        }
    }

    public class NurbsCurve : Curve
    {
        private double[] m_knots;

        private NurbsCurve() { }

        public NurbsCurvePointList Points { get; private set; } = new NurbsCurvePointList();
        public int Degree { get; private set; }
        public bool IsPeriodic { get; private set; }

        // A periodic curve repeats its first Degree points at the end over uniform knots; an open
        // one is clamped, so it starts and ends at its end points.
        public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points)
        {
            var locations = points.ToList();
            if (periodic && locations.Count > 2 && locations[0].DistanceTo(locations[^1]) == 0) locations.RemoveAt(locations.Count - 1);
            degree = Math.Min(degree, locations.Count - 1);
            if (degree < 1) return null;
            if (periodic) locations.AddRange(locations.Take(degree).ToList());
            int count = locations.Count;
            var curve = new NurbsCurve { Degree = degree, IsPeriodic = periodic };
            curve.Points.Items = locations.Select(p => new ControlPoint(p, 1)).ToList();
            // The full classic knot vector of Points.Count + Degree + 1 values is kept, two more
            // than RhinoCommon's Knots list, which leaves out the superfluous end knots; Start and
            // End read it at indices Degree and Points.Count.
            curve.m_knots = Enumerable.Range(0, count + degree + 1)
                .Select(i => periodic ? (double)i : Math.Clamp(i - degree, 0, count - degree)).Select(k => (double)k).ToArray();
            return curve;
        }

        internal override double Start => m_knots[Degree];
        internal override double End => m_knots[Points.Count];
        internal override IReadOnlyList<Point3d> Hull => Points.Items.Select(p => p.Location).ToList();
        public override int SpanCount => m_knots.Skip(Degree).Take(Points.Count - Degree + 1).Distinct().Count() - 1;

        internal override IEnumerable<double> Samples()
        {
            var knots = m_knots.Skip(Degree).Take(Points.Count - Degree + 1).Distinct().ToList();
            int steps = Degree == 1 ? 1 : 32;
            for (int k = 0; k < knots.Count - 1; k++)
                for (int i = 0; i < steps; i++) yield return knots[k] + (knots[k + 1] - knots[k]) * i / steps;
            yield return knots[^1];
        }

        // De Boor's algorithm on the weighted points.
        public override Point3d PointAt(double t)
        {
            t = Math.Clamp(t, Start, End);
            int span = Degree;
            while (span < Points.Count - 1 && t >= m_knots[span + 1]) span++;
            var d = new double[Degree + 1][];
            for (int j = 0; j <= Degree; j++)
            {
                var p = Points[span - Degree + j];
                d[j] = [p.Location.X * p.Weight, p.Location.Y * p.Weight, p.Location.Z * p.Weight, p.Weight];
            }
            for (int r = 1; r <= Degree; r++)
                for (int j = Degree; j >= r; j--)
                {
                    int i = span - Degree + j;
                    double alpha = (t - m_knots[i]) / (m_knots[i + Degree - r + 1] - m_knots[i]);
                    for (int c = 0; c < 4; c++) d[j][c] = (1 - alpha) * d[j - 1][c] + alpha * d[j][c];
                }
            var w = d[Degree];
            return new Point3d(w[0] / w[3], w[1] / w[3], w[2] / w[3]);
        }

        public override bool TryGetPolyline(out Polyline polyline)
        {
            polyline = Degree == 1 ? new Polyline(Points.Items.Select(p => p.Location)) : null;
            return polyline != null;
        }

        public override NurbsCurve ToNurbsCurve() => (NurbsCurve)Duplicate();

        internal override void ApplyTransform(Transform transform) =>
            Points.Items = Points.Items.Select(p => new ControlPoint(transform.Apply(p.Location), p.Weight)).ToList();

        internal override void CopyFields()
        {
            m_knots = (double[])m_knots.Clone();
            Points = new NurbsCurvePointList { Items = Points.Items.ToList() };
        }

        // For the archive: the whole curve from its parts.
        internal double[] Knots => m_knots;
        internal static NurbsCurve FromParts(int degree, bool periodic, List<ControlPoint> points, double[] knots) =>
            new NurbsCurve { Degree = degree, IsPeriodic = periodic, Points = new NurbsCurvePointList { Items = points }, m_knots = knots };
    }
}
