// Stand-in for Grasshopper's component kernel, which cannot be had here: components register
// their parameters, and the stand-in application gives them inputs, solves them once, reads
// their outputs and runtime messages, and bakes them.
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }
    public enum GH_Exposure { primary }
    public enum GH_RuntimeMessageLevel { Remark, Warning, Error }

    public interface IGH_Param
    {
        bool Optional { get; set; }
    }

    internal class Param : IGH_Param
    {
        public bool Optional { get; set; }
    }

    /// <summary>One registered parameter: its names, access, the type of its data and its default.</summary>
    internal record Parameter(string Name, string NickName, GH_ParamAccess Access, Type Type, object Default, IGH_Param Param);

    public class GH_InputParamManager
    {
        private readonly List<Parameter> m_items;
        internal GH_InputParamManager(List<Parameter> items) { m_items = items; }

        public IGH_Param this[int index] => m_items[index].Param;

        internal int Add(Type type, string name, string nickname, GH_ParamAccess access, object defaultValue, IGH_Param param = null)
        {
            m_items.Add(new Parameter(name, nickname, access, type, defaultValue, param ?? new Param()));
            return m_items.Count - 1;
        }

        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(typeof(Rhino.Geometry.Curve), name, nickname, access, null);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            Add(typeof(double), name, nickname, access, null);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) =>
            Add(typeof(double), name, nickname, access, defaultValue);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) =>
            Add(typeof(bool), name, nickname, access, defaultValue);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) =>
            Add(typeof(int), name, nickname, access, defaultValue, new Parameters.Param_Integer());
    }

    public class GH_OutputParamManager
    {
        private readonly GH_InputParamManager m_manager;
        internal GH_OutputParamManager(List<Parameter> items) { m_manager = new GH_InputParamManager(items); }

        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) =>
            m_manager.AddCurveParameter(name, nickname, description, access);
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetDataList(int paramIndex, IEnumerable data);
    }

    // One solve's data: each input's list of values (one for an item), and each output's.
    internal class DataAccess : IGH_DataAccess
    {
        internal readonly List<object>[] Inputs, Outputs;
        internal DataAccess(List<object>[] inputs, int outputs)
        {
            Inputs = inputs;
            Outputs = Enumerable.Range(0, outputs).Select(_ => new List<object>()).ToArray();
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (Inputs[index].FirstOrDefault() is not T value) return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            list.AddRange(Inputs[index].OfType<T>());
            return Inputs[index].Count > 0;
        }

        public bool SetDataList(int paramIndex, IEnumerable data)
        {
            Outputs[paramIndex] = data.Cast<object>().ToList();
            return true;
        }
    }

    public abstract class GH_Component
    {
        internal readonly List<Parameter> Inputs = [], Outputs = [];
        internal readonly List<(GH_RuntimeMessageLevel Level, string Text)> Messages = [];

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Category = category;
            RegisterInputParams(new GH_InputParamManager(Inputs));
            RegisterOutputParams(new GH_OutputParamManager(Outputs));
        }

        internal string Name { get; }
        internal string NickName { get; }
        internal string Category { get; }
        internal Bitmap IconImage => Icon;

        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        public virtual bool IsBakeCapable => false;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => Messages.Add((level, text));

        public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids) { }
        public virtual void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids) { }

        // One solve with the given data; an empty input takes its default, and a required input
        // that stays empty stops the solve with a warning, as Grasshopper does.
        internal List<object>[] Solve(List<object>[] data)
        {
            Messages.Clear();
            BeforeSolveInstance();
            var inputs = Inputs.Select((p, i) => data[i].Count > 0 || p.Default == null ? data[i] : [p.Default]).ToArray();
            var access = new DataAccess(inputs, Outputs.Count);
            var missing = Inputs.Where((p, i) => !p.Param.Optional && inputs[i].Count == 0).ToList();
            foreach (var p in missing) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.Name} failed to collect data");
            if (missing.Count == 0) SolveInstance(access);
            return access.Outputs;
        }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
        public virtual string Version => null;
        public virtual Bitmap Icon => null;
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Integer : IGH_Param
    {
        internal readonly Dictionary<string, int> NamedValues = new(StringComparer.OrdinalIgnoreCase);
        public bool Optional { get; set; }
        public void AddNamedValue(string name, int value) => NamedValues[name] = value;
    }
}
