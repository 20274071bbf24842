// Stand-in for Grasshopper's kernel, the host program that loads rmSolve; it is not served by
// any registry and cannot run here. It holds the members that rmSolve calls, in the forms it
// calls them, and the least host side: give a component's inputs, run SolveInstance once,
// read its outputs, runtime messages and icon. No canvas, document, data trees or files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Grasshopper.GUI
{
    // rmSolve imports this namespace and uses nothing from it.
    internal static class GH_GuiNamespace { }
}

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }

    /// <summary>
    /// Grasshopper's own enum also has Blank and Remark levels; this stub has only Warning and
    /// Error.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Warning, Error }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
    }

    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }
        public abstract string Version { get; }
        public abstract string Description { get; }
        public abstract Bitmap Icon { get; }
        public abstract Guid Id { get; }
        public abstract string AuthorName { get; }
        public abstract string AuthorContact { get; }
    }

    public abstract class GH_DocumentObject
    {
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text, null, click);
            menu.Items.Add(item);
            return item;
        }
    }

    public abstract class GH_Component : GH_DocumentObject, IGH_DataAccess
    {
        internal class GH_Param
        {
            public string Name;
            public GH_ParamAccess Access;
            public List<object> Default;
            public List<object> Data;
        }

        public abstract class GH_ParamManager
        {
            internal readonly List<GH_Param> Params = new List<GH_Param>();

            protected int Add(string name, GH_ParamAccess access, IEnumerable defaults = null)
            {
                Params.Add(new GH_Param { Name = name, Access = access, Default = defaults?.Cast<object>().ToList() });
                return Params.Count - 1;
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            /// <summary>
            /// These drop the nickname and description, which Grasshopper keeps on each parameter.
            /// </summary>
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) { return Add(name, access, new[] { defaultValue }); }
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<int> defaultValues) { return Add(name, access, defaultValues); }
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) { return Add(name, access, new[] { defaultValue }); }
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<double> defaultValues) { return Add(name, access, defaultValues); }
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) { return Add(name, access, new[] { defaultValue }); }
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue) { return Add(name, access, new[] { defaultValue }); }
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Rhino.Geometry.Plane defaultValue) { return Add(name, access, new[] { defaultValue }); }
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddGeometryParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) { return Add(name, access); }
        }

        readonly GH_InputParamManager inputs = new GH_InputParamManager();
        readonly GH_OutputParamManager outputs = new GH_OutputParamManager();
        readonly List<Tuple<GH_RuntimeMessageLevel, string>> messages = new List<Tuple<GH_RuntimeMessageLevel, string>>();

        /// <summary>
        /// nickname and description are ignored here, unlike Grasshopper, which keeps them as the
        /// component's NickName and Description.
        /// </summary>
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            Category = category;
            SubCategory = subCategory;
            RegisterInputParams(inputs);
            RegisterOutputParams(outputs);
        }

        public string Name { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public Bitmap Icon_24x24 => Icon;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);

        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            messages.Add(Tuple.Create(level, text));
        }

        // ---- host side: what Grasshopper's canvas and solver would do ----

        public void SetInput(int index, params object[] values)
        {
            inputs.Params[index].Data = values.ToList();
        }

        public void SetInputList(int index, IEnumerable values)
        {
            inputs.Params[index].Data = values.Cast<object>().ToList();
        }

        /// <summary>
        /// Calls SolveInstance exactly once. Grasshopper calls it once per item when an item input
        /// holds several values, whereas GetData here reads only the first value.
        /// </summary>
        public void ComputeData()
        {
            messages.Clear();
            foreach (GH_Param output in outputs.Params) output.Data = new List<object>();
            SolveInstance(this);
        }

        public List<object> Output(int index)
        {
            return outputs.Params[index].Data;
        }

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return messages.Where(m => m.Item1 == level).Select(m => m.Item2).ToList();
        }

        static T Cast<T>(object value)
        {
            return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
        }

        bool IGH_DataAccess.GetData<T>(int index, ref T destination)
        {
            List<object> data = inputs.Params[index].Data ?? inputs.Params[index].Default;
            if (data == null || data.Count == 0) return false;
            destination = Cast<T>(data[0]);
            return true;
        }

        bool IGH_DataAccess.GetDataList<T>(int index, List<T> list)
        {
            List<object> data = inputs.Params[index].Data ?? inputs.Params[index].Default;
            if (data == null) return false;
            list.AddRange(data.Select(Cast<T>));
            return true;
        }

        bool IGH_DataAccess.SetData(int index, object data)
        {
            outputs.Params[index].Data = new List<object> { data };
            return true;
        }

        bool IGH_DataAccess.SetDataList(int index, IEnumerable data)
        {
            outputs.Params[index].Data = data.Cast<object>().ToList();
            return true;
        }
    }
}
