// Stand-in host: the host's scriptable objects as the COM scripting layer reaches them (ModulePlugin_* and the
// desktop's IDispatch getters): handles per scope, their descriptions, and method calls in block text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;

namespace PrirezaHost
{
    public partial class Host
    {
        /// <summary>The host's objects: the application and, through it, the desktop.</summary>
        public readonly HostApplication Application = new HostApplication();

        /// <summary>A handle's object and its reference count.</summary>
        private class HandleRef
        {
            public HostObject Object;
            public int Count;
        }

        private readonly Dictionary<int, Dictionary<int, HandleRef>> _scopes = new Dictionary<int, Dictionary<int, HandleRef>>();
        private readonly Dictionary<long, HostObject> _objectsById = new Dictionary<long, HostObject>();
        private int _nextScope = 1;
        private int _nextHandle = 1;

        /// <summary>The host's main thread: posted calls run there.</summary>
        private Thread _mainThread;
        private readonly BlockingCollection<long> _posted = new BlockingCollection<long>();

        private void AddComServices()
        {
            _mainThread = Thread.CurrentThread;
            _services["ModulePlugin_PostMainWndMessage"] = a =>
            {
                if (Thread.CurrentThread == _mainThread)
                    Native.Call(new IntPtr(a[0]));
                else
                    _posted.Add(a[0]);
                return 1;
            };
            _services["ModulePlugin_CreateNewCOMObjectScope"] = a =>
            {
                lock (_scopes)
                {
                    _scopes[_nextScope] = new Dictionary<int, HandleRef>();
                    return _nextScope++;
                }
            };
            _services["ModulePlugin_ReleaseCOMObjectScope"] = a =>
            {
                lock (_scopes)
                    _scopes.Remove((int)a[0]);
                return 0;
            };
            Func<long[], long> byProgId = a => (long)(uint)HandleFor((int)a[0], ObjectForProgId(Native.Str(a[1])));
            _services["ModulePlugin_GetIDispatchAndAddRef"] = byProgId;
            _services["GetIDispatchAndAddRef"] = byProgId;
            _services["ModulePlugin_WrapIDispatchGetHandle"] = a =>
            {
                HostObject o;
                lock (_scopes)
                    _objectsById.TryGetValue(a[1], out o);
                return (uint)HandleFor((int)a[0], o);
            };
            _services["ModulePlugin_ReleaseIDispatch"] = a => AddRef((int)a[0], (int)a[1], -1);
            _services["ModulePlugin_AddRef"] = a => AddRef((int)a[0], (int)a[1], 1);
            Func<long[], long> info = a =>
            {
                HostObject o = Lookup((int)a[0], (int)a[1]);
                if (o == null)
                    return 0;
                Native.SetString(a[2], DescribeObject(o));
                return 1;
            };
            _services["ModulePlugin_GetIDispatchInfo"] = info;
            _services["GetIDispatchInfo"] = info;
            Func<long[], long> invoke = a =>
            {
                string reply = InvokeMethod((int)a[0], (int)a[1], Native.Str(a[2]));
                if (reply == null)
                    return 0;
                Native.SetString(a[3], reply);
                return 1;
            };
            _services["ModulePlugin_InvokeIDispatchMethod"] = invoke;
            _services["InvokeIDispatchMethod"] = invoke;
            _services["GetDesktopIDispatchAndAddRef"] = a => (uint)HandleFor((int)a[0], Application.Desktop);
            _services["GetApplicationIDispatchAndAddRef"] = a => (uint)HandleFor((int)a[0], Application);
        }

        /// <summary>Runs the calls posted to the main thread until <paramref name="done"/> says to stop.</summary>
        public void ServePostedCalls(Func<bool> done)
        {
            while (!done())
            {
                long f;
                if (_posted.TryTake(out f, 50))
                    Native.Call(new IntPtr(f));
            }
        }

        private HostObject ObjectForProgId(string progId)
        {
            switch (progId)
            {
                case "PrirezaHost.Application": return Application;
                case "PrirezaHost.Desktop": return Application.Desktop;
                default: return null;
            }
        }

        /// <summary>
        /// The handle of an object in a scope, with one more reference (the same handle while it lives);
        /// -1 for no object or no scope.
        /// </summary>
        public int HandleFor(int scopeId, HostObject o)
        {
            lock (_scopes)
            {
                Dictionary<int, HandleRef> scope;
                if (o == null || !_scopes.TryGetValue(scopeId, out scope))
                    return -1;
                _objectsById[o.Id] = o;
                foreach (KeyValuePair<int, HandleRef> kv in scope)
                {
                    if (kv.Value.Object == o)
                    {
                        kv.Value.Count++;
                        return kv.Key;
                    }
                }
                scope[_nextHandle] = new HandleRef { Object = o, Count = 1 };
                return _nextHandle++;
            }
        }

        /// <summary>Adds or releases a reference; the handle goes when its last reference does.</summary>
        private long AddRef(int scopeId, int handle, int delta)
        {
            lock (_scopes)
            {
                Dictionary<int, HandleRef> scope;
                HandleRef r;
                if (_scopes.TryGetValue(scopeId, out scope) && scope.TryGetValue(handle, out r) && (r.Count += delta) <= 0)
                    scope.Remove(handle);
            }
            return 0;
        }

        /// <summary>The object behind a handle, or null once it or its scope was released.</summary>
        public HostObject Lookup(int scopeId, int handle)
        {
            lock (_scopes)
            {
                Dictionary<int, HandleRef> scope;
                HandleRef r;
                if (_scopes.TryGetValue(scopeId, out scope) && scope.TryGetValue(handle, out r))
                    return r.Object;
                return null;
            }
        }

        public int ScopeCount
        {
            get { lock (_scopes) return _scopes.Count; }
        }

        public int HandleCount(int scopeId)
        {
            lock (_scopes)
                return _scopes.ContainsKey(scopeId) ? _scopes[scopeId].Count : 0;
        }

        private static string X(string s)
        {
            return SecurityElement.Escape(s);
        }

        private static string DescribeObject(HostObject o)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<IDispatchInfo><DispatchType><Name>" + X(o.TypeName) + "</Name><Doc>" + X(o.Doc) + "</Doc></DispatchType><Functions>");
            foreach (HostMethod m in o.Methods.Values)
            {
                sb.Append("<Function><Name>" + X(m.Name) + "</Name><Doc>" + X(m.Doc) + "</Doc><Return><BasicType>" + m.ReturnType + "</BasicType></Return>");
                foreach (HostParam p in m.Params)
                    sb.Append("<Param><Name>" + X(p.Name) + "</Name><VarType><BasicType>" + p.Type + "</BasicType>" + (p.Optional ? "<Optional>true</Optional>" : "") + "</VarType></Param>");
                sb.Append("</Function>");
            }
            return sb.Append("</Functions></IDispatchInfo>").ToString();
        }

        /// <summary>Calls the method a DispatchInvokeCall block names; the reply's XML, "" for none, null on failure.</summary>
        private string InvokeMethod(int scopeId, int handle, string blockText)
        {
            HostObject o = Lookup(scopeId, handle);
            if (o == null)
                return null;
            BlockNode call = BlockNode.Parse(blockText);
            string name = call.Value("FunctionName");
            HostMethod method;
            if (!o.Methods.TryGetValue(name, out method))
                return null;
            Dictionary<string, object> given = new Dictionary<string, object>();
            BlockNode parameters = call.Child("FunctionParameters");
            if (parameters != null)
            {
                foreach (BlockNode p in parameters.Children)
                    given[p.Value("Name")] = FromVariant(scopeId, p.Child("Variant"));
            }
            object[] args = method.Params.Select(p => given.ContainsKey(p.Name) ? given[p.Name] : null).ToArray();
            object result;
            try
            {
                result = method.Body(args);
            }
            catch (Exception e)
            {
                Out.WriteLine("[host] " + o.TypeName + "." + name + " failed: " + e.Message);
                return null;
            }
            return method.ReturnType == VT.VOID || result == null ? "" : ToVariant(scopeId, result);
        }

        private object FromVariant(int scopeId, BlockNode v)
        {
            int type = int.Parse(v.Value("VARTYPE"));
            string s = v.Value("StringValue");
            if ((type & VT.ARRAY) != 0)
            {
                BlockNode items = v.Child("SafeArrayItems");
                return items == null ? new object[0] : items.Children.Select(i => FromVariant(scopeId, i)).ToArray();
            }
            switch (type)
            {
                case 2: case VT.I4: case 22: return int.Parse(s, CultureInfo.InvariantCulture);
                case 4: case VT.R8: return double.Parse(s, CultureInfo.InvariantCulture);
                case VT.BOOL: return s != "0";
                case VT.DISPATCH: return Lookup(scopeId, int.Parse(s));
                default: return s;
            }
        }

        private string ToVariant(int scopeId, object value)
        {
            if (value is object[])
            {
                StringBuilder items = new StringBuilder();
                foreach (object item in (object[])value)
                    items.Append(ToVariant(scopeId, item));
                return "<Variant><VARTYPE>" + (VT.ARRAY | VT.VARIANT) + "</VARTYPE><StringValue></StringValue><SafeArrayItems>" + items + "</SafeArrayItems></Variant>";
            }
            int type;
            string s;
            if (value is HostObject) { type = VT.DISPATCH; s = HandleFor(scopeId, (HostObject)value).ToString(); }
            else if (value is bool) { type = VT.BOOL; s = (bool)value ? "true" : "false"; }
            else if (value is int) { type = VT.I4; s = value.ToString(); }
            else if (value is double) { type = VT.R8; s = ((double)value).ToString("R", CultureInfo.InvariantCulture); }
            else { type = VT.BSTR; s = Convert.ToString(value, CultureInfo.InvariantCulture); }
            return "<Variant><VARTYPE>" + type + "</VARTYPE><StringValue>" + X(s) + "</StringValue></Variant>";
        }
    }

    /// <summary>
    /// Reads block text ("$begin 'Name'", "key='text'" or "key=value" lines, "$end 'Name'").
    /// </summary>
    public class BlockNode
    {
        public string Name;
        public readonly List<BlockNode> Children = new List<BlockNode>();
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string Value(string key)
        {
            string v;
            return Values.TryGetValue(key, out v) ? v : null;
        }

        public BlockNode Child(string name)
        {
            return Children.Find(c => c.Name == name);
        }

        public static BlockNode Parse(string text)
        {
            Stack<BlockNode> open = new Stack<BlockNode>();
            BlockNode root = null;
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("$begin '"))
                {
                    BlockNode node = new BlockNode { Name = line.Substring(8, line.Length - 9) };
                    if (open.Count > 0)
                        open.Peek().Children.Add(node);
                    else
                        root = node;
                    open.Push(node);
                }
                else if (line.StartsWith("$end '"))
                    open.Pop();
                else if (line.Contains("=") && open.Count > 0)
                {
                    int eq = line.IndexOf('=');
                    string v = line.Substring(eq + 1);
                    if (v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'"))
                        v = v.Substring(1, v.Length - 2).Replace("\\'", "'");
                    open.Peek().Values[line.Substring(0, eq)] = v;
                }
            }
            return root;
        }
    }
}
