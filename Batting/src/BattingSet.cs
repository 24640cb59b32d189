using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Batting
{
    /// <summary>
    /// One batting is a set of curve objects: the primary carries BattingData, and every other
    /// piece carries BattingPiece with the same set id.
    /// </summary>
    public static class BattingSet
    {
        public static bool IsBatting(RhinoObject obj) =>
            BattingData.From(obj?.Geometry) != null || BattingPiece.From(obj?.Geometry) != null;

        // A piece gives the object of its set that carries the data; what is not batting gives null.
        public static RhinoObject Primary(RhinoObject obj)
        {
            if (BattingData.From(obj?.Geometry) != null) return obj;
            var piece = BattingPiece.From(obj?.Geometry);
            return piece == null ? null : obj.Document?.Objects.GetObjectList(ObjectType.Curve)
                .FirstOrDefault(other => BattingData.From(other.Geometry)?.SetId == piece.SetId);
        }

        public static List<RhinoObject> Primaries(IEnumerable<RhinoObject> objects) =>
            objects.Select(Primary).Where(primary => primary != null).DistinctBy(primary => primary.Id).ToList();

        public static IEnumerable<RhinoObject> Pieces(RhinoObject primary)
        {
            var data = BattingData.From(primary.Geometry);
            if (data == null || primary.Document == null) return [];
            return primary.Document.Objects.GetObjectList(ObjectType.Curve)
                .Where(obj => BattingPiece.From(obj.Geometry)?.SetId == data.SetId).ToList();
        }

        // Null attributes give the document's defaults.
        public static List<Guid> Add(RhinoDoc doc, List<Curve> curves, ObjectAttributes attributes) =>
            curves.Select(curve => attributes == null ? doc.Objects.AddCurve(curve) : doc.Objects.AddCurve(curve, attributes)).ToList();

        /// <summary>
        /// The object's old pieces are deleted and curves 1.. added in their place; with
        /// replaceObject the object itself takes curves[0] and keeps its id.
        /// </summary>
        public static void Replace(RhinoObject obj, List<Curve> curves, bool replaceObject)
        {
            var doc = obj.Document;
            foreach (var piece in Pieces(obj)) doc.Objects.Delete(piece, true);
            var attributes = obj.Attributes.Duplicate();
            attributes.ObjectId = Guid.Empty;
            Add(doc, curves.Skip(1).ToList(), attributes);
            if (replaceObject) doc.Objects.Replace(obj.Id, curves[0]);
        }
    }
}
