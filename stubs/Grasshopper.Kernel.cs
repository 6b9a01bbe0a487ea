// Stand-in for Grasshopper, Rhino's visual scripting host, which no registry serves and which is not
// rebuilt here. It holds only the members that the plug-in and the example call, and does their work
// plainly: components register parameters, a document solves them in wiring order, data is passed
// between parameters; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_Exposure { hidden, primary, secondary }
    public enum GH_IconDisplayMode { icon, name }
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_ParamWireDisplay { @default, faint, hidden }
    /// <summary>
    /// This enum has no Remark level, unlike Grasshopper's, so the example's loop over the levels
    /// prints only blank, warning and error messages.
    /// </summary>
    public enum GH_RuntimeMessageLevel { Blank, Warning, Error }

    /// <summary>What the host reads of a plug-in assembly.</summary>
    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }
        public abstract string Version { get; }
        public abstract Bitmap Icon { get; }
        public abstract string Description { get; }
        public abstract Guid Id { get; }
        public abstract string AuthorName { get; }
        public abstract string AuthorContact { get; }
        public abstract string AssemblyVersion { get; }
    }

    /// <summary>Anything a document holds: a component, a parameter, a slider or a value list.</summary>
    public abstract class GH_DocumentObject
    {
        protected GH_Attributes m_attributes;

        protected GH_DocumentObject(string name, string nickname, string description)
        {
            Name = name;
            NickName = nickname;
            Description = description;
        }

        public string Name { get; }
        public string NickName { get; set; }
        public string Description { get; }
        public GH_Attributes Attributes => m_attributes;

        public virtual void CreateAttributes() => m_attributes = new GH_Attributes();

        public virtual void AddedToDocument(GH_Document document) { }
    }

    /// <summary>
    /// A parameter: an input or output of a component, or a control. Its data in a solution is its
    /// sources' data, or else its own persistent (default) data.
    /// </summary>
    public class GH_Param : GH_DocumentObject
    {
        private readonly List<GH_Param> sources = new List<GH_Param>();

        public GH_Param(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description)
        {
            Access = access;
            CreateAttributes();
        }

        public GH_ParamAccess Access { get; }
        public bool Optional { get; set; }
        public bool Hidden { get; set; }
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public IList<GH_Param> Sources => sources.AsReadOnly();
        public int SourceCount => sources.Count;
        public GH_Structure<IGH_Goo> PersistentData { get; set; } = new GH_Structure<IGH_Goo>();
        public virtual GH_Structure<IGH_Goo> VolatileData { get; internal set; } = new GH_Structure<IGH_Goo>();

        public void AddSource(GH_Param source) => sources.Add(source);

        public void RemoveAllSources() => sources.Clear();

        internal void CollectData()
        {
            if (sources.Count == 0)
            {
                VolatileData = PersistentData;
                return;
            }
            var data = new GH_Structure<IGH_Goo>();
            foreach (var source in sources)
                for (int i = 0; i < source.VolatileData.Paths.Count; i++)
                    data.EnsurePath(source.VolatileData.Paths[i]).AddRange(source.VolatileData.Branches[i]);
            VolatileData = data;
        }

        protected static GH_Structure<IGH_Goo> Single(object value)
        {
            var data = new GH_Structure<IGH_Goo>();
            data.Add(GH_Convert.ToGoo(value), new GH_Path(0));
            return data;
        }
    }

    public interface IGH_Component
    {
        GH_ComponentParamServer Params { get; }
    }

    public class GH_ComponentParamServer
    {
        public List<GH_Param> Input { get; } = new List<GH_Param>();
        public List<GH_Param> Output { get; } = new List<GH_Param>();
    }

    public abstract class GH_Component : GH_DocumentObject, IGH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> messages = new List<(GH_RuntimeMessageLevel, string)>();

        protected GH_Component(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description)
        {
            Category = category;
            SubCategory = subcategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Category { get; }
        public string SubCategory { get; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public string Message { get; set; }
        public GH_IconDisplayMode IconDisplayMode { get; set; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;
        /// <summary>The icon the toolbar shows.</summary>
        public Bitmap ToolbarIcon => Icon;
        public abstract Guid ComponentGuid { get; }

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        /// <summary>
        /// Called once per solution by Solve below, unlike Grasshopper, which runs SolveInstance
        /// once for each matched item of item-access inputs. Here a component sees all of an
        /// input's data in a single call.
        /// </summary>
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }

        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));

        /// <summary>The messages of the last solve at one level.</summary>
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            messages.Where(m => m.Level == level).Select(m => m.Text).ToList();

        internal void Solve()
        {
            messages.Clear();
            Params.Input.ForEach(p => p.CollectData());
            Params.Output.ForEach(p => p.VolatileData = new GH_Structure<IGH_Goo>());
            try
            {
                BeforeSolveInstance();
                SolveInstance(new GH_DataAccess(Params));
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        public class GH_ParamManager
        {
            private readonly List<GH_Param> parameters;

            internal GH_ParamManager(List<GH_Param> parameters) => this.parameters = parameters;

            public GH_Param this[int index] => parameters[index];

            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double? @default = null) => Add(name, nickname, description, access, @default);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int? @default = null) => Add(name, nickname, description, access, @default);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, null);
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, null);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, null);
            public int AddBrepParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, null);
            public int AddMeshParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(name, nickname, description, access, null);

            private int Add(string name, string nickname, string description, GH_ParamAccess access, object @default)
            {
                var param = new GH_Param(name, nickname, description, access);
                if (@default != null)
                    param.PersistentData.Add(GH_Convert.ToGoo(@default), new GH_Path(0));
                parameters.Add(param);
                return parameters.Count - 1;
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<GH_Param> parameters) : base(parameters) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<GH_Param> parameters) : base(parameters) { }

            public void HideParameter(int index) => this[index].Hidden = true;
        }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree(int index, out GH_Structure<IGH_Goo> tree);
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree<T>(int index, GH_Structure<T> tree);
    }

    internal class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_ComponentParamServer parameters;

        internal GH_DataAccess(GH_ComponentParamServer parameters) => this.parameters = parameters;

        /// <summary>
        /// Returns the first item of the whole input, whatever its branch or access, where
        /// Grasshopper would hand over the item for the current iteration.
        /// </summary>
        public bool GetData<T>(int index, ref T destination)
        {
            var goo = parameters.Input[index].VolatileData.AllData().FirstOrDefault();
            if (goo == null || !goo.CastTo(out T value))
                return false;
            destination = value;
            return true;
        }

        public bool GetDataList<T>(int index, List<T> list)
        {
            var data = parameters.Input[index].VolatileData.AllData().ToList();
            foreach (var goo in data)
            {
                if (!goo.CastTo(out T value))
                    return false;
                list.Add(value);
            }
            return data.Count > 0;
        }

        public bool GetDataTree(int index, out GH_Structure<IGH_Goo> tree)
        {
            tree = parameters.Input[index].VolatileData;
            return true;
        }

        public bool SetData(int index, object data) => SetDataList(index, new[] { data });

        public bool SetDataList(int index, IEnumerable data)
        {
            var tree = new GH_Structure<IGH_Goo>();
            tree.EnsurePath(new GH_Path(0));
            foreach (var item in data)
                tree.Add(GH_Convert.ToGoo(item), new GH_Path(0));
            parameters.Output[index].VolatileData = tree;
            return true;
        }

        public bool SetDataTree<T>(int index, GH_Structure<T> tree)
        {
            var data = new GH_Structure<IGH_Goo>();
            for (int i = 0; i < tree.Paths.Count; i++)
                data.EnsurePath(tree.Paths[i]).AddRange(tree.Branches[i].Select(item => GH_Convert.ToGoo(item)));
            parameters.Output[index].VolatileData = data;
            return true;
        }
    }

    public static class GH_Convert
    {
        /// <summary>
        /// Every value that is not already goo is wrapped in this stub's generic GH_Goo, unlike
        /// Grasshopper, which gives a typed goo such as a number or text wrapper.
        /// </summary>
        public static IGH_Goo ToGoo(object data) => data as IGH_Goo ?? new GH_Goo(data);
    }

    /// <summary>A wrapped value, as a parameter passes it on.</summary>
    internal class GH_Goo : IGH_Goo
    {
        private readonly object value;

        internal GH_Goo(object value) => this.value = value;

        /// <summary>
        /// Succeeds when the value is a T, or a number asked for as another number type or as text.
        /// </summary>
        public bool CastTo<T>(out T target)
        {
            target = default;
            if (value is T same)
            {
                target = same;
                return true;
            }
            if (!IsNumber(value?.GetType()))
                return false;
            if (typeof(T) == typeof(string))
                target = (T)(object)Convert.ToString(value, CultureInfo.InvariantCulture);
            else if (IsNumber(typeof(T)))
                target = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            else
                return false;
            return true;
        }

        private static bool IsNumber(Type type) =>
            type != null && !type.IsEnum && Type.GetTypeCode(type) >= TypeCode.SByte && Type.GetTypeCode(type) <= TypeCode.Decimal;

        public override string ToString() => Convert.ToString(value, CultureInfo.CurrentCulture);
    }

    /// <summary>A definition: the objects a user placed, solved in wiring order.</summary>
    public class GH_Document
    {
        private readonly List<GH_DocumentObject> objects = new List<GH_DocumentObject>();

        public void AddObject(GH_DocumentObject obj, bool update)
        {
            if (obj.Attributes == null)
                obj.CreateAttributes();
            objects.Add(obj);
            obj.AddedToDocument(this);
            if (update)
                NewSolution();
        }

        /// <summary>Solves each component once, after the components it is wired to.</summary>
        public void NewSolution()
        {
            var solved = new HashSet<GH_Component>();
            foreach (var component in objects.OfType<GH_Component>())
                Solve(component, solved);
        }

        private void Solve(GH_Component component, HashSet<GH_Component> solved)
        {
            if (!solved.Add(component))
                return;
            var sources = component.Params.Input.SelectMany(p => p.Sources).ToList();
            foreach (var upstream in objects.OfType<GH_Component>().Where(c => c.Params.Output.Intersect(sources).Any()))
                Solve(upstream, solved);
            component.Solve();
        }
    }
}

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool CastTo<T>(out T target);
    }
}
