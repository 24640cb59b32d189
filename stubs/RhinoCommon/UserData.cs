// Stand-in for RhinoCommon's user data and its binary archive, which cannot be had here. User
// data follows its geometry through Duplicate and Transform, and is written and read through
// the archive.
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rhino.DocObjects.Custom
{
    public abstract class UserData
    {
        public virtual string Description => GetType().Name;
        public virtual bool ShouldWrite => false;
        // The product of every transform the data has followed.
        public Transform Transform { get; private set; }

        protected virtual void OnDuplicate(UserData source) { }
        protected virtual void OnTransform(Transform transform) => Transform = transform * Transform;
        protected virtual bool Write(BinaryArchiveWriter archive) => false;
        protected virtual bool Read(BinaryArchiveReader archive) => false;

        internal void Duplicated(UserData source) { Transform = source.Transform; OnDuplicate(source); }
        internal void Transformed(Transform transform) => OnTransform(transform);
        internal bool WriteTo(BinaryArchiveWriter archive) => Write(archive);
        internal bool ReadFrom(BinaryArchiveReader archive) => Read(archive);
    }

    public class UserDataList
    {
        internal readonly List<UserData> Items = [];

        public bool Add(UserData data)
        {
            Items.RemoveAll(item => item.GetType() == data.GetType());
            Items.Add(data);
            return true;
        }

        public UserData Find(Type type) => Items.FirstOrDefault(type.IsInstanceOfType);
    }
}

namespace Rhino.FileIO
{
    public class BinaryArchiveWriter
    {
        private readonly BinaryWriter m_writer;
        internal BinaryArchiveWriter(Stream stream) { m_writer = new BinaryWriter(stream); }

        public void Write3dmChunkVersion(int major, int minor) { WriteInt(major); WriteInt(minor); }
        public void WriteDouble(double value) => m_writer.Write(value);
        public void WriteInt(int value) => m_writer.Write(value);
        public void WriteBool(bool value) => m_writer.Write(value);
        public void WriteGuid(Guid value) => m_writer.Write(value.ToByteArray());
        public void WriteVector3d(Vector3d value) { WriteDouble(value.X); WriteDouble(value.Y); WriteDouble(value.Z); }

        // A tag for the kind, then the curve's parts: 0 none, 1 polyline, 2 NURBS.
        public void WriteGeometry(GeometryBase geometry)
        {
            // Only polyline and NURBS curves keep their shape in this stub; any other geometry is
            // written as tag 0 alone, unlike RhinoCommon, whose archive writes any geometry.
            if (geometry is PolylineCurve polyline && polyline.TryGetPolyline(out var points))
            {
                WriteInt(1);
                WriteInt(points.Count);
                foreach (var p in points) WriteVector3d(p - new Point3d());
            }
            else if (geometry is NurbsCurve nurbs)
            {
                WriteInt(2);
                WriteInt(nurbs.Degree);
                WriteBool(nurbs.IsPeriodic);
                WriteInt(nurbs.Points.Count);
                for (int i = 0; i < nurbs.Points.Count; i++) { WriteVector3d(nurbs.Points[i].Location - new Point3d()); WriteDouble(nurbs.Points[i].Weight); }
                foreach (var knot in nurbs.Knots) WriteDouble(knot);
            }
            else WriteInt(0);
        }
    }

    public class BinaryArchiveReader
    {
        private readonly BinaryReader m_reader;
        internal BinaryArchiveReader(Stream stream) { m_reader = new BinaryReader(stream); }

        public void Read3dmChunkVersion(out int major, out int minor) { major = ReadInt(); minor = ReadInt(); }
        public double ReadDouble() => m_reader.ReadDouble();
        public int ReadInt() => m_reader.ReadInt32();
        public bool ReadBool() => m_reader.ReadBoolean();
        public Guid ReadGuid() => new Guid(m_reader.ReadBytes(16));
        public Vector3d ReadVector3d() => new Vector3d(ReadDouble(), ReadDouble(), ReadDouble());
        private Point3d ReadPoint() => new Point3d() + ReadVector3d();

        public GeometryBase ReadGeometry()
        {
            switch (ReadInt())
            {
                case 1:
                    int count = ReadInt();
                    return new PolylineCurve(Enumerable.Range(0, count).Select(_ => ReadPoint()).ToList());
                case 2:
                    int degree = ReadInt();
                    bool periodic = ReadBool();
                    var points = new List<ControlPoint>();
                    for (int i = 0, n = ReadInt(); i < n; i++) points.Add(new ControlPoint(ReadPoint(), ReadDouble()));
                    var knots = Enumerable.Range(0, points.Count + degree + 1).Select(_ => ReadDouble()).ToArray();
                    return NurbsCurve.FromParts(degree, periodic, points, knots);
                // Tag 0 and any unknown tag give null, so geometry that was not a polyline or
                // NURBS curve reads back as null here, unlike RhinoCommon, which reads back the
                // geometry it wrote.
                default:
                    return null;
            }
        }
    }
}
