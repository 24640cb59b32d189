// Stand-in for RhinoCommon's document, its objects and tables, plug-ins and commands, which
// cannot be had here: the document the stand-in application keeps and the commands run on.
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.DocObjects.Tables;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino
{
    /// <summary>
    /// A single in-memory document that the commands act on, which becomes the active document when
    /// it is constructed. Its object table holds duplicated curves with ids and running numbers,
    /// and a redraw walks the enabled conduits and the gripped objects into a fresh pipeline.
    /// Selecting an unselected object raises SelectObjects with that one object.
    /// </summary>
    public class RhinoDoc
    {
        internal RhinoDoc()
        {
            Objects = new ObjectTable(this);
            Views = new ViewTable(this);
            ActiveDoc = this;
        }

        public static RhinoDoc ActiveDoc { get; private set; }
        public ObjectTable Objects { get; }
        public ViewTable Views { get; }
        /// <summary>
        /// Fixed at 0.001, whereas RhinoCommon reads the tolerance from the document's settings.
        /// </summary>
        public double ModelAbsoluteTolerance => 0.001;
        public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes();

        public static event EventHandler<RhinoObjectSelectionEventArgs> SelectObjects;

        internal void OnSelected(RhinoObject obj) => SelectObjects?.Invoke(this, new RhinoObjectSelectionEventArgs(this, [obj]));
    }
}

namespace Rhino.ApplicationSettings
{
    public static class AppearanceSettings
    {
        public static System.Drawing.Color FeedbackColor { get; set; } = System.Drawing.Color.Black;
    }
}

namespace Rhino.Commands
{
    public enum Result { Success, Cancel, Nothing, Failure }
    public enum RunMode { Interactive, Scripted }

    public abstract class Command
    {
        public abstract string EnglishName { get; }
        protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
        internal Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
    }
}

namespace Rhino.PlugIns
{
    public enum LoadReturnCode { Success, ErrorShowDialog, ErrorNoDialog }

    public abstract class PlugIn
    {
        protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

        internal LoadReturnCode Load(out string errorMessage)
        {
            errorMessage = null;
            return OnLoad(ref errorMessage);
        }
    }
}

namespace Rhino.DocObjects
{
    [Flags]
    public enum ObjectType { None = 0, Curve = 4 }

    public class ObjectAttributes
    {
        public Guid ObjectId { get; set; }
        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public class RhinoObjectSelectionEventArgs : EventArgs
    {
        internal RhinoObjectSelectionEventArgs(RhinoDoc document, RhinoObject[] objects) { Document = document; RhinoObjects = objects; }
        public RhinoObject[] RhinoObjects { get; }
        public RhinoDoc Document { get; }
    }

    public class GripObject
    {
        public Point3d CurrentLocation { get; set; }
    }

    public class RhinoObject
    {
        private bool m_selected;

        internal RhinoObject() { }

        internal int Number { get; set; }
        internal CustomObjectGrips Grips { get; set; }
        public Guid Id { get; internal set; }
        public GeometryBase Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; internal set; }
        public RhinoDoc Document { get; internal set; }

        // Turning grips on asks the registered enablers first; a curve none of them serves
        // gets its own control-point grips.
        public bool GripsOn
        {
            get => Grips != null;
            set
            {
                if (!value) Grips = null;
                else if (Grips == null)
                {
                    CustomObjectGrips.TurnOn(this);
                    if (Grips == null && Geometry is Curve curve) EnableCustomGrips(new CurveGrips(curve));
                }
            }
        }

        public GripObject[] GetGrips() => Grips?.Items.ToArray();

        public bool EnableCustomGrips(CustomObjectGrips grips)
        {
            grips.OwnerObject = this;
            Grips = grips;
            return true;
        }

        public int IsSelected(bool checkSubObjects) => m_selected ? 1 : 0;
        /// <summary>
        /// Always true whatever the flags, unlike RhinoCommon, which checks locking, visibility and
        /// selection state.
        /// </summary>
        public bool IsSelectable(bool ignoreSelectionState, bool ignoreGripsState, bool ignoreLayerLocking, bool ignoreLayerVisibility) => true;

        public int Select(bool on)
        {
            bool was = m_selected;
            m_selected = on;
            if (on && !was) Document?.OnSelected(this);
            return on ? 1 : 0;
        }
    }

    public class ObjRef
    {
        private readonly RhinoObject m_object;
        internal ObjRef(RhinoObject obj) { m_object = obj; }
        public RhinoObject Object() => m_object;
        public Curve Curve() => m_object.Geometry as Curve;
    }
}

namespace Rhino.DocObjects.Tables
{
    public class ObjectTable
    {
        private readonly RhinoDoc m_doc;
        private int m_count;
        internal readonly List<RhinoObject> Items = [];

        internal ObjectTable(RhinoDoc doc) { m_doc = doc; }

        public Guid AddCurve(Curve curve) => AddCurve(curve, null);

        // An id given in the attributes is kept while no other object holds it.
        public Guid AddCurve(Curve curve, ObjectAttributes attributes)
        {
            var attrs = attributes?.Duplicate() ?? new ObjectAttributes();
            if (attrs.ObjectId == Guid.Empty || FindId(attrs.ObjectId) != null) attrs.ObjectId = Guid.NewGuid();
            Items.Add(new RhinoObject { Id = attrs.ObjectId, Geometry = curve.DuplicateCurve(), Attributes = attrs, Document = m_doc, Number = ++m_count });
            return attrs.ObjectId;
        }

        // The object keeps its id and number; its grips go off, as they were made for the old curve.
        public bool Replace(Guid objectId, Curve curve)
        {
            var obj = FindId(objectId);
            if (obj == null) return false;
            obj.Geometry = curve.DuplicateCurve();
            obj.Grips = null;
            return true;
        }

        public bool Delete(RhinoObject obj, bool quiet) => Items.Remove(obj);
        public RhinoObject FindId(Guid id) => Items.FirstOrDefault(obj => obj.Id == id);
        public bool Select(Guid id) => FindId(id)?.Select(true) == 1;

        public int UnselectAll()
        {
            var selected = Items.Where(obj => obj.IsSelected(false) > 0).ToList();
            foreach (var obj in selected) obj.Select(false);
            return selected.Count;
        }

        /// <summary>
        /// Only the Curve flag is looked at, so any other type gives an empty list, while
        /// RhinoCommon filters for every object type.
        /// </summary>
        public IEnumerable<RhinoObject> GetObjectList(ObjectType type) =>
            Items.Where(obj => type.HasFlag(ObjectType.Curve) && obj.Geometry is Curve).ToList();
    }

    public class ViewTable
    {
        private readonly RhinoDoc m_doc;
        internal ViewTable(RhinoDoc doc) { m_doc = doc; }

        public RhinoView ActiveView { get; } = new RhinoView();

        // Draws the enabled conduits and each object's grips into the view's pipeline.
        public void Redraw() => ActiveView.Drawn = Draw();

        internal DisplayPipeline Draw()
        {
            var pipeline = new DisplayPipeline();
            foreach (var conduit in DisplayConduit.Shown.ToList()) conduit.Draw(new DrawEventArgs(m_doc, pipeline));
            foreach (var obj in Items.Where(obj => obj.Grips != null).ToList())
                obj.Grips.Draw(new GripsDrawEventArgs(m_doc, pipeline));
            return pipeline;
        }

        private IEnumerable<RhinoObject> Items => m_doc.Objects.Items;
    }
}
