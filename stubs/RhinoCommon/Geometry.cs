// Stand-in for RhinoCommon's basic geometry types (points, vectors, planes, transforms), which
// cannot be had here. Only the members this project calls.
using System;

namespace Rhino.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double DistanceTo(Point3d other) => (this - other).Length;
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => FormattableString.Invariant($"{X:0.###},{Y:0.###},{Z:0.###}");
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool Unitize()
        {
            double length = Length;
            if (length == 0) return false;
            X /= length; Y /= length; Z /= length;
            return true;
        }

        public void Transform(Transform transform) => this = transform.ApplyVector(this);

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static Vector3d operator *(double t, Vector3d a) => a * t;
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public override string ToString() => FormattableString.Invariant($"{X:0.###},{Y:0.###},{Z:0.###}");
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            normal.Unitize();
            Origin = origin;
            ZAxis = normal;
            // Any unit vector square to the normal serves as the x axis.
            var x = Vector3d.CrossProduct(Math.Abs(normal.Z) < 0.9 ? Vector3d.ZAxis : new Vector3d(1, 0, 0), normal);
            x.Unitize();
            XAxis = x;
            YAxis = Vector3d.CrossProduct(normal, x);
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
    }

    /// <summary>
    /// This struct has no members here, unlike RhinoCommon's ComponentIndex, which carries a
    /// component type and an index.
    /// </summary>
    public struct ComponentIndex
    {
    }

    public enum TransformSimilarityType { OrientationReversing = -1, NotSimilarity = 0, OrientationPreserving = 1 }

    /// <summary>An affine transform: a 3x3 linear part and a translation.</summary>
    public struct Transform
    {
        private double[] m_linear, m_move;

        private Transform(double[] linear, double[] move) { m_linear = linear; m_move = move; }

        /// <summary>
        /// A default Transform acts as the identity here because both parts fall back to identity
        /// values. RhinoCommon's default Transform is all zeros, and its Transform is a full 4x4
        /// matrix, while this one is affine with no projective row.
        /// </summary>
        private double[] L => m_linear ?? [1, 0, 0, 0, 1, 0, 0, 0, 1];
        private double[] T => m_move ?? [0, 0, 0];

        public double Determinant
        {
            get
            {
                var a = L;
                return a[0] * (a[4] * a[8] - a[5] * a[7]) - a[1] * (a[3] * a[8] - a[5] * a[6]) + a[2] * (a[3] * a[7] - a[4] * a[6]);
            }
        }

        // A similarity's linear part is a multiple of a rotation or a reflection: its columns are
        // square to each other and of one length.
        public TransformSimilarityType SimilarityType
        {
            get
            {
                var a = L;
                var columns = new[] { new Vector3d(a[0], a[3], a[6]), new Vector3d(a[1], a[4], a[7]), new Vector3d(a[2], a[5], a[8]) };
                double scale = columns[0] * columns[0], tolerance = 1e-9 * Math.Max(1, scale);
                bool similar = scale > tolerance
                    && Math.Abs(columns[1] * columns[1] - scale) < tolerance && Math.Abs(columns[2] * columns[2] - scale) < tolerance
                    && Math.Abs(columns[0] * columns[1]) < tolerance && Math.Abs(columns[1] * columns[2]) < tolerance
                    && Math.Abs(columns[0] * columns[2]) < tolerance;
                if (!similar) return TransformSimilarityType.NotSimilarity;
                return Determinant > 0 ? TransformSimilarityType.OrientationPreserving : TransformSimilarityType.OrientationReversing;
            }
        }

        public static Transform operator *(Transform a, Transform b)
        {
            double[] x = a.L, y = b.L, linear = new double[9];
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    linear[3 * r + c] = x[3 * r] * y[c] + x[3 * r + 1] * y[3 + c] + x[3 * r + 2] * y[6 + c];
            var move = a.ApplyVector(new Vector3d(b.T[0], b.T[1], b.T[2]));
            return new Transform(linear, [move.X + a.T[0], move.Y + a.T[1], move.Z + a.T[2]]);
        }

        public static Transform Translation(Vector3d motion) => new Transform(null, [motion.X, motion.Y, motion.Z]);

        public static Transform Scale(Point3d anchor, double factor) =>
            Linear([factor, 0, 0, 0, factor, 0, 0, 0, factor], anchor);

        public static Transform Mirror(Plane plane) => Outer(plane, 2);

        public static Transform PlanarProjection(Plane plane) => Outer(plane, 1);

        // I - k n n^T about the plane's origin: k = 1 projects onto the plane, k = 2 mirrors in it.
        private static Transform Outer(Plane plane, double k)
        {
            var n = plane.ZAxis;
            double[] c = [n.X, n.Y, n.Z], linear = new double[9];
            for (int r = 0; r < 3; r++)
                for (int col = 0; col < 3; col++)
                    linear[3 * r + col] = (r == col ? 1 : 0) - k * c[r] * c[col];
            return Linear(linear, plane.Origin);
        }

        private static Transform Linear(double[] linear, Point3d anchor)
        {
            var t = new Transform(linear, null);
            var moved = t.ApplyVector(new Vector3d(anchor.X, anchor.Y, anchor.Z));
            return new Transform(linear, [anchor.X - moved.X, anchor.Y - moved.Y, anchor.Z - moved.Z]);
        }

        internal Vector3d ApplyVector(Vector3d v)
        {
            var a = L;
            return new Vector3d(a[0] * v.X + a[1] * v.Y + a[2] * v.Z, a[3] * v.X + a[4] * v.Y + a[5] * v.Z, a[6] * v.X + a[7] * v.Y + a[8] * v.Z);
        }

        internal Point3d Apply(Point3d p) => new Point3d(T[0], T[1], T[2]) + ApplyVector(p - new Point3d());
    }
}
