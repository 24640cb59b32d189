/*
 * Stores the recipe for a set of batting curves on the first curve of that set: its base curve, an
 * optional second curve, width, depth axis, style, exclusion curves and a set id. Build copies its
 * inputs, has BattingPattern make the pieces, puts this data on the first piece and puts a
 * BattingPiece holding only the set id on each other piece. Rebuild runs Build again from the
 * stored values, with any given arguments taking their place, and keeps the same set id.
 * OnDuplicate and OnTransform keep copies and moved objects consistent. Write and Read store
 * everything in a versioned chunk, and Read gives defaults to fields that older minor versions
 * lack.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.FileIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Batting
{
    [Guid("8B0C5E2A-6C1D-4F57-9C33-2E6F4B7A91D4")]
    public class BattingData : UserData
    {
        /// <summary>
        /// Holds its own duplicates, made in Build and OnDuplicate, so changes to the caller's
        /// curves don't reach it.
        /// </summary>
        private List<Curve> m_exclusions = new List<Curve>();

        public BattingStyle Style { get; private set; } = new BattingStyle();

        // The second boundary for batting that runs between two curves rather
        // than off a single one, and the unit direction of the depth axis.
        public Curve Base { get; private set; }
        public Curve Other { get; private set; }
        public double Width { get; private set; }
        public Vector3d Axis { get; private set; }

        /// <summary>
        /// Shared with the BattingPiece markers on the set's other curves. Build and Read both
        /// replace an empty id with a new one.
        /// </summary>
        public Guid SetId { get; private set; }

        public IReadOnlyList<Curve> Exclusions => m_exclusions;
        public bool IsBetween => Other != null;

        public override string Description => "Batting";
        /// <summary>
        /// Without a base curve nothing is written, and Read reports failure when it reads no base.
        /// </summary>
        public override bool ShouldWrite => Base != null;

        public static BattingData From(GeometryBase geometry) => geometry?.UserData.Find(typeof(BattingData)) as BattingData;

        // Geometry for a new set of batting. The data is hung on the first
        // piece and the rest carry the set's id.
        public static List<Curve> Build(Curve baseCurve, Curve other, double width, Vector3d axis, BattingStyle style,
            IEnumerable<Curve> exclusions = null, Guid setId = default, bool preview = false)
        {
            var data = new BattingData
            {
                Base = baseCurve.DuplicateCurve(),
                Other = other?.DuplicateCurve(),
                // Between two edges the thickness is the distance across - anything typed
                // is only the answer to the all-along question and isn't used.
                Width = other == null ? width : BattingPattern.Thickness(baseCurve, other, axis),
                Axis = axis,
                Style = style,
                SetId = setId == Guid.Empty ? Guid.NewGuid() : setId,
                m_exclusions = (exclusions?.Select(curve => curve.DuplicateCurve()) ?? Enumerable.Empty<Curve>()).ToList()
            };

            var curves = data.Curves(!preview).ToList();
            // If the pattern yields nothing, a copy of the base is used so there is still a first
            // curve to carry the data.
            if (curves.Count == 0) curves.Add(baseCurve.DuplicateCurve());

            // Only the first curve carries the full recipe; the others carry just the set id.
            curves[0].UserData.Add(data);
            for (int i = 1; i < curves.Count; i++) curves[i].UserData.Add(new BattingPiece { SetId = data.SetId });

            return curves;
        }

        // The pattern's blocks and, if the style asks for them, the faces.
        IEnumerable<Curve> Curves(bool clean)
        {
            // clean is true except when Build is asked for a preview.
            var blocks = Other == null ? BattingPattern.Create(Base, Width, Axis, Style, clean) : BattingPattern.CreateBetween(Base, Other, Axis, Style, clean);
            var faces = Style.Faces ?
                (Other != null ?
                    [Base.DuplicateCurve(), Other.DuplicateCurve()]
                    : BattingPattern.Faces(Base, Width, Axis, Style.Alignment))
                : [];

            // Every piece is cut at the exclusions.
            return blocks.Concat(faces).SelectMany(curve => BattingPattern.CutOut(curve, m_exclusions, Axis, Width));
        }

        /// <summary>
        /// A null argument falls back to the stored value, so this cannot clear Other. Axis and set
        /// id are always kept.
        /// </summary>
        public List<Curve> Rebuild(Curve baseCurve = null, Curve other = null, double? width = null, BattingStyle style = null,
            IEnumerable<Curve> exclusions = null) =>
            Build(baseCurve ?? Base, other ?? Other, width ?? Width, Axis, style ?? Style, exclusions ?? Exclusions, SetId);

        protected override void OnDuplicate(UserData source)
        {
            if (source is not BattingData data) return;
            Base = data.Base?.DuplicateCurve();
            Other = data.Other?.DuplicateCurve();
            Width = data.Width;
            Axis = data.Axis;
            Style = data.Style;
            SetId = data.SetId;
            // Exclusions are copied curve by curve, so transforming the copy doesn't move the
            // source's curves.
            m_exclusions = data.m_exclusions.Select(curve => curve.DuplicateCurve()).ToList();
        }

        // Without this the curves, the exclusions and the depth axis would
        // stand still when the object is moved.
        protected override void OnTransform(Transform transform)
        {
            base.OnTransform(transform);
            Base?.Transform(transform);
            Other?.Transform(transform);
            foreach (var curve in m_exclusions) curve.Transform(transform);

            // Vector3d is a struct, so it is transformed in a local and assigned back. It is
            // unitized afterwards because scaling changes its length.
            var axis = Axis;
            axis.Transform(transform);
            axis.Unitize();
            Axis = axis;

            // A negative determinant (a mirror) doesn't change how thick it is.
            if (transform.SimilarityType != TransformSimilarityType.NotSimilarity)
                Width *= Math.Pow(Math.Abs(transform.Determinant), 1.0 / 3.0);
        }

        protected override bool Write(BinaryArchiveWriter archive)
        {
            // Version 1.4. Read checks the minor number to decide which of the later fields exist,
            // so the field order here must match Read.
            archive.Write3dmChunkVersion(1, 4);
            archive.WriteDouble(Width);
            archive.WriteVector3d(Axis);
            archive.WriteGeometry(Base);
            archive.WriteGuid(SetId);
            archive.WriteInt(m_exclusions.Count);
            foreach (var curve in m_exclusions) archive.WriteGeometry(curve);

            archive.WriteDouble(Style.Shape);
            archive.WriteInt((int)Style.Corners);
            archive.WriteDouble(Style.Spacing);
            archive.WriteInt((int)Style.Alignment);
            archive.WriteBool(Style.Faces);

            // The flag comes first so Read knows whether a curve follows.
            archive.WriteBool(Other != null);
            if (Other != null) archive.WriteGeometry(Other);
            return true;
        }

        protected override bool Read(BinaryArchiveReader archive)
        {
            archive.Read3dmChunkVersion(out int major, out int minor);

            Width = archive.ReadDouble();
            Axis = archive.ReadVector3d();
            Base = archive.ReadGeometry() as Curve;
            // Emptied before reading so no earlier exclusions survive.
            m_exclusions = [];
            if (minor >= 1)
            {
                SetId = archive.ReadGuid();
                for (int count = archive.ReadInt(), i = 0; i < count; i++)
                    if (archive.ReadGeometry() is Curve curve) m_exclusions.Add(curve);
            }

            var style = new BattingStyle();
            // Each minor level adds fields, and files from before that level keep the BattingStyle
            // defaults.
            if (minor >= 2) style = style with { Shape = archive.ReadDouble() };
            // An integer that names no Corners value falls back to Fan.
            if (minor >= 3) style = style with { Corners = Valid(archive.ReadInt(), Corners.Fan) };
            // Files before minor 4 have no second curve, so they always read back as batting along
            // a single curve.
            Other = null;
            if (minor >= 4)
            {
                style = style with { Spacing = archive.ReadDouble(), Alignment = Valid(archive.ReadInt(), Alignment.Centre), Faces = archive.ReadBool() };
                if (archive.ReadBool()) Other = archive.ReadGeometry() as Curve;
            }
            Style = style;

            // Files before minor 1 have no set id, so a new one is made.
            if (SetId == Guid.Empty) SetId = Guid.NewGuid();
            // Fails when the stored base geometry is missing or isn't a curve.
            return Base != null;
        }

        /// <summary>
        /// Checks the raw integer with Enum.IsDefined. For example, 7 returns the fallback if no
        /// member has that value, and so does a combination of flags.
        /// </summary>
        internal static T Valid<T>(int value, T fallback) where T : struct, Enum =>
            Enum.IsDefined(typeof(T), value) ? (T)(object)value : fallback;
    }

    // One of the pieces of a set other than the first, marked with the
    // set's id.
    [Guid("5D21A7C4-0B8E-4F6A-A3C9-7E14B2D86F03")]
    public class BattingPiece : UserData
    {
        /// <summary>
        /// Ties this piece to the BattingData that carries the same id.
        /// </summary>
        public Guid SetId { get; set; }

        public override string Description => "Batting piece";
        public override bool ShouldWrite => true;

        public static BattingPiece From(GeometryBase geometry) => geometry?.UserData.Find(typeof(BattingPiece)) as BattingPiece;

        protected override void OnDuplicate(UserData source)
        {
            if (source is BattingPiece piece) SetId = piece.SetId;
        }

        protected override bool Write(BinaryArchiveWriter archive)
        {
            // Version 1.0. Read skips the version and reads only the id.
            archive.Write3dmChunkVersion(1, 0);
            archive.WriteGuid(SetId);
            return true;
        }

        protected override bool Read(BinaryArchiveReader archive)
        {
            archive.Read3dmChunkVersion(out _, out _);
            SetId = archive.ReadGuid();
            return true;
        }
    }
}
