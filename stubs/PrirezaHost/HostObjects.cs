// Stand-in host: a plain in-memory object model for the host's scriptable objects (the application, the
// desktop, projects and designs), with the methods the stand-in offers to scripts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrirezaHost
{
    /// <summary>VARIANT type numbers the stand-in declares and answers with.</summary>
    public static class VT
    {
        public const int I4 = 3, R8 = 5, BSTR = 8, DISPATCH = 9, BOOL = 11, VARIANT = 12, VOID = 24, ARRAY = 0x2000;
    }

    /// <summary>A parameter of a host method.</summary>
    public class HostParam
    {
        public string Name;
        public int Type;
        public bool Optional;

        public HostParam(string name, int type, bool optional = false)
        {
            Name = name;
            Type = type;
            Optional = optional;
        }
    }

    /// <summary>A method of a host object: its signature and what it does.</summary>
    public class HostMethod
    {
        public string Name;
        public string Doc;
        public int ReturnType;
        public HostParam[] Params;
        public Func<object[], object> Body;
    }

    /// <summary>A scriptable host object. Arguments arrive by name; a missing optional one is null.</summary>
    public class HostObject
    {
        private static long _nextId = 0x1000;

        /// <summary>The object's "IDispatch pointer", as the host hands it to plug-ins.</summary>
        public readonly long Id;
        public readonly string TypeName;
        public readonly string Doc;
        public readonly Dictionary<string, HostMethod> Methods = new Dictionary<string, HostMethod>();

        public HostObject(string typeName, string doc)
        {
            Id = System.Threading.Interlocked.Increment(ref _nextId);
            TypeName = typeName;
            Doc = doc;
        }

        protected void Method(string name, string doc, int returnType, Func<object[], object> body, params HostParam[] parameters)
        {
            Methods[name] = new HostMethod { Name = name, Doc = doc, ReturnType = returnType, Params = parameters, Body = body };
        }

        public object Call(string name, object[] args)
        {
            HostMethod method;
            if (!Methods.TryGetValue(name, out method))
                throw new MissingMethodException(TypeName, name);
            return method.Body(args);
        }
    }

    public class HostApplication : HostObject
    {
        public readonly HostDesktop Desktop = new HostDesktop();

        public HostApplication() : base("Application", "The stand-in host application")
        {
            Method("GetAppDesktop", "The desktop", VT.DISPATCH, a => Desktop);
            Method("GetName", "The application's name", VT.BSTR, a => "Prireza stand-in host");
        }
    }

    public class HostDesktop : HostObject
    {
        public readonly List<HostProject> Projects = new List<HostProject>();
        public HostProject ActiveProject;

        public HostDesktop() : base("Desktop", "The desktop: projects and their designs")
        {
            Method("GetVersion", "The host's version", VT.BSTR, a => "2026.1 (stand-in)");
            Method("NewProject", "Creates a project (named ProjectN unless a name is given) and makes it active", VT.DISPATCH,
                a => ActiveProject = AddProject((string)a[0] ?? NextProjectName()), new HostParam("name", VT.BSTR, true));
            Method("GetProjects", "All open projects", VT.VARIANT, a => Projects.ToArray());
            Method("GetActiveProject", "The active project, or none", VT.DISPATCH, a => ActiveProject);
            Method("SetActiveProject", "Makes the named project active", VT.DISPATCH,
                a => ActiveProject = FindProject((string)a[0]), new HostParam("name", VT.BSTR));
            Method("CloseProject", "Closes the named project", VT.VOID, a =>
            {
                HostProject p = FindProject((string)a[0]);
                Projects.Remove(p);
                if (ActiveProject == p)
                    ActiveProject = Projects.LastOrDefault();
                return null;
            }, new HostParam("name", VT.BSTR));
        }

        /// <summary>The first free name "ProjectN".</summary>
        private string NextProjectName()
        {
            int n = 1;
            while (Projects.Exists(p => p.Name == "Project" + n))
                n++;
            return "Project" + n;
        }

        public HostProject AddProject(string name)
        {
            HostProject p = new HostProject(name);
            Projects.Add(p);
            return p;
        }

        public HostProject FindProject(string name)
        {
            HostProject p = Projects.Find(x => x.Name == name);
            if (p == null)
                throw new ArgumentException("No project named " + name);
            return p;
        }
    }

    public class HostProject : HostObject
    {
        public string Name;
        public bool Modified;
        public readonly List<HostDesign> Designs = new List<HostDesign>();

        public HostProject(string name) : base("Project", "A project")
        {
            Name = name;
            Method("GetName", "The project's name", VT.BSTR, a => Name);
            Method("Rename", "Renames the project", VT.VOID, a => { Name = (string)a[0]; Modified = true; return null; }, new HostParam("newName", VT.BSTR));
            Method("InsertDesign", "Inserts a design of a type", VT.DISPATCH, a =>
            {
                HostDesign d = new HostDesign((string)a[1], (string)a[0]);
                Designs.Add(d);
                Modified = true;
                return d;
            }, new HostParam("designType", VT.BSTR), new HostParam("designName", VT.BSTR));
            Method("GetDesigns", "All designs of the project", VT.VARIANT, a => Designs.ToArray());
            Method("GetDesign", "The named design", VT.DISPATCH, a => FindDesign((string)a[0]), new HostParam("name", VT.BSTR));
            Method("SetModified", "Marks the project modified or not", VT.VOID, a => { Modified = (bool)a[0]; return null; }, new HostParam("modified", VT.BOOL));
            Method("IsModified", "Whether the project has unsaved changes", VT.BOOL, a => Modified);
        }

        public HostDesign FindDesign(string name)
        {
            HostDesign d = Designs.Find(x => x.Name == name);
            if (d == null)
                throw new ArgumentException("No design named " + name + " in " + Name);
            return d;
        }
    }

    public class HostDesign : HostObject
    {
        public string Name;
        public string DesignType;
        public readonly Dictionary<string, string> Variables = new Dictionary<string, string>();
        public object LastChange;

        public HostDesign(string name, string designType) : base("Design", "A design")
        {
            Name = name;
            DesignType = designType;
            Method("GetName", "The design's name", VT.BSTR, a => Name);
            Method("GetDesignType", "The design's type", VT.BSTR, a => DesignType);
            Method("SetVariableValue", "Sets a variable (a number with its unit)", VT.VOID,
                a => { Variables[(string)a[0]] = Convert.ToString(a[1], System.Globalization.CultureInfo.InvariantCulture); return null; },
                new HostParam("name", VT.BSTR), new HostParam("value", VT.BSTR));
            Method("GetVariableValue", "A variable's value", VT.BSTR, a =>
            {
                string v;
                if (!Variables.TryGetValue((string)a[0], out v))
                    throw new ArgumentException("No variable named " + a[0]);
                return v;
            }, new HostParam("name", VT.BSTR));
            Method("GetVariables", "The names of the design's variables", VT.VARIANT, a => Variables.Keys.ToArray<object>());
            Method("ChangeProperty", "Takes a property change as nested arrays and keeps it", VT.VOID,
                a => { LastChange = a[0]; return null; }, new HostParam("data", VT.VARIANT));
            Method("GetLastChange", "The last property change, as it arrived", VT.VARIANT, a => LastChange);
        }
    }
}
