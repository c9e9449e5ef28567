// Stand-in host: does the host's part and no more. It starts the plug-in core, answers the services the
// plug-ins ask the host for, and performs host actions by calling the callbacks the plug-ins registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Melmedex.Prireza.PluginCoreDotNet;

namespace PrirezaHost
{
    /// <summary>
    /// The stand-in host. <see cref="Start"/> starts it once per process; <see cref="Run"/> performs one action line.
    /// </summary>
    public partial class Host
    {
        private static Host _instance;
        private static readonly string[] _severityNames = { "warning", "error", "info", "incomplete", "fatal" };

        private readonly Native.Handler _handler;
        private readonly Dictionary<string, Func<long[], long>> _services = new Dictionary<string, Func<long[], long>>();
        private readonly Dictionary<string, Func<string[], string>> _actions = new Dictionary<string, Func<string[], string>>();
        private readonly Dictionary<ulong, string> _strings = new Dictionary<ulong, string>();
        private ulong _nextToken = 1;

        /// <summary>Every message the plug-ins posted, as printed: "[error] text".</summary>
        public readonly List<string> Messages = new List<string>();

        /// <summary>Where messages and action results are printed.</summary>
        public TextWriter Out = Console.Out;

        /// <summary>The app domain that actions address; the default domain unless one was created.</summary>
        public int Domain { get; set; }

        public int DefaultDomain { get; private set; }

        public static string ExeDir
        {
            get { return Path.GetDirectoryName(typeof(Host).Assembly.Location); }
        }

        /// <summary>Starts the host: installs its services and starts the plug-in core, as the real host does.</summary>
        public static Host Start()
        {
            if (_instance == null)
            {
                _instance = new Host();
                PluginMain.Init("");
            }
            return _instance;
        }

        private Host()
        {
            DefaultDomain = Domain = AppDomain.CurrentDomain.Id;
            _handler = Dispatch;
            Native.HostSetHandler(_handler);
            AddCoreServices();
            AddCoreActions();
            AddSchedulerActions();
            AddComServices();
            AddDesktopServices();
            AddDesktopActions();
            AddUdoServices();
            AddUdoActions();
            AddUddServices();
            AddUddActions();
        }

        /// <summary>Performs one action line ("name arg ..."), returns what it printed.</summary>
        public string Run(string line)
        {
            string[] words = Split(line);
            if (words.Length == 0)
                return "";
            Func<string[], string> action;
            if (!_actions.TryGetValue(words[0], out action))
                throw new ArgumentException("Unknown action: " + words[0] + " (known: " + string.Join(", ", _actions.Keys) + ")");
            string[] args = new string[words.Length - 1];
            Array.Copy(words, 1, args, 0, args.Length);
            string result = words[0] + ": " + action(args);
            Out.WriteLine(result);
            return result;
        }

        // ---- helpers for actions ----

        /// <summary>Calls the callback registered under <paramref name="registerName"/> for the current domain.</summary>
        protected long Invoke(string registerName, params object[] args)
        {
            return InvokeIn(registerName, Domain, args);
        }

        protected long InvokeIn(string registerName, int domain, params object[] args)
        {
            IntPtr fn = Native.HostGetCallback(registerName, domain);
            if (fn == IntPtr.Zero)
                throw new InvalidOperationException("No callback registered with " + registerName + " for app domain " + domain);
            long[] raw = new long[args.Length];
            List<long> allocated = new List<long>();
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] is string || args[i] == null)
                    {
                        raw[i] = Native.Utf8((string)args[i]);
                        allocated.Add(raw[i]);
                    }
                    else if (args[i] is IntPtr)
                        raw[i] = ((IntPtr)args[i]).ToInt64();
                    else
                        raw[i] = Convert.ToInt64(args[i]);
                }
                return Native.Call(fn, raw);
            }
            finally
            {
                foreach (long p in allocated)
                    Native.Free(p);
            }
        }

        protected static bool Bool1(long raw)
        {
            return (raw & 0xff) != 0;
        }

        /// <summary>A fresh string slot of the host's, for a callback that returns a string by token.</summary>
        protected ulong NewToken()
        {
            lock (_strings)
            {
                ulong token = _nextToken++;
                _strings[token] = null;
                return token;
            }
        }

        protected string TakeString(ulong token)
        {
            lock (_strings)
            {
                string s = _strings[token];
                _strings.Remove(token);
                return s;
            }
        }

        protected static string Quote(string s)
        {
            return s == null ? "(none)" : "\"" + s + "\"";
        }

        /// <summary>A path as the host hands it over: full, relative to the working directory.</summary>
        protected static string FullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        /// <summary>A plug-in assembly: a path, or a file name in the exe directory.</summary>
        protected static string PluginPath(string path)
        {
            return path.Length == 0 ? path : File.Exists(path) ? Path.GetFullPath(path) : Path.Combine(ExeDir, path);
        }

        protected static string Arg(string[] args, int i, string fallback = null)
        {
            if (i < args.Length)
                return args[i];
            if (fallback != null)
                return fallback;
            throw new ArgumentException("Missing argument " + (i + 1));
        }

        /// <summary>Splits an action line into words; double quotes group words.</summary>
        public static string[] Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder cur = null;
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    if (cur == null)
                        cur = new StringBuilder();
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (cur != null)
                        words.Add(cur.ToString());
                    cur = null;
                }
                else
                {
                    if (cur == null)
                        cur = new StringBuilder();
                    cur.Append(c);
                }
            }
            if (cur != null)
                words.Add(cur.ToString());
            return words.ToArray();
        }

        // ---- the services the plug-ins call ----

        private long Dispatch(IntPtr namePtr, IntPtr argsPtr, int count)
        {
            string name = Marshal.PtrToStringAnsi(namePtr);
            long[] args = new long[count];
            if (count > 0)
                Marshal.Copy(argsPtr, args, 0, count);
            Func<long[], long> service;
            if (!_services.TryGetValue(name, out service))
            {
                Console.Error.WriteLine("[host] " + name + " is not served by the stand-in host");
                return 0;
            }
            try
            {
                return service(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[host] " + name + " failed: " + e);
                return 0;
            }
        }

        protected static double ReadDouble(long p)
        {
            return BitConverter.Int64BitsToDouble(Marshal.ReadInt64(new IntPtr(p)));
        }

        protected static void WriteDouble(long p, double v)
        {
            Marshal.WriteInt64(new IntPtr(p), BitConverter.DoubleToInt64Bits(v));
        }

        private void AddCoreServices()
        {
            _services["SetStringByToken"] = a =>
            {
                lock (_strings)
                    _strings[(ulong)a[0]] = Native.Str(a[1]);
                return 0;
            };
            _services["AddMessage"] = a =>
            {
                int severity = (int)a[1];
                string text = "[" + (severity >= 0 && severity < _severityNames.Length ? _severityNames[severity] : "message") + "] " + Native.Str(a[0]);
                lock (Messages)
                    Messages.Add(text);
                Out.WriteLine(text);
                return 0;
            };
            _services["Log"] = a =>
            {
                Console.Error.WriteLine("[log " + ((int)a[1] == 1 ? "error" : "debug") + "] " + Native.Str(a[2]) + ": " + Native.Str(a[0]));
                return 0;
            };
            _services["GetExeDir"] = a => DirectoryService(a[0], ExeDir);
            _services["GetSysLibraryDir"] = a => DirectoryService(a[0], Environment.GetEnvironmentVariable("PRIREZA_SYSLIB_DIR"));
            _services["GetUserLibraryDir"] = a => DirectoryService(a[0], Environment.GetEnvironmentVariable("PRIREZA_USERLIB_DIR"));
            _services["GetPersonalLibraryDir"] = a => DirectoryService(a[0], Environment.GetEnvironmentVariable("PRIREZA_PERSONALLIB_DIR"));
            _services["IsUnitStringValid"] = a => Units.IsValid(Native.Str(a[0])) ? 1 : 0;
            _services["ToSI"] = a => ConvertInPlace(a, Units.ToSI);
            _services["FromSI"] = a => ConvertInPlace(a, Units.FromSI);
            _services["ParseNumberAsDouble"] = a =>
            {
                double value;
                string unit;
                if (!Units.ParseNumber(Native.Str(a[0]), out value, out unit))
                    return 0;
                WriteDouble(a[1], value);
                Native.SetString(a[2], unit);
                return 1;
            };
            _services["ParseNumberAsComplex"] = a =>
            {
                double re, im;
                bool isComplex;
                string unit;
                if (!Units.ParseComplex(Native.Str(a[0]), out re, out im, out isComplex, out unit))
                    return 0;
                WriteDouble(a[1], re);
                WriteDouble(a[2], im);
                Marshal.WriteInt32(new IntPtr(a[3]), isComplex ? 1 : 0);
                Native.SetString(a[4], unit);
                return 1;
            };
        }

        private delegate bool Conversion(string unit, ref double value);

        private static long ConvertInPlace(long[] a, Conversion convert)
        {
            double v = ReadDouble(a[1]);
            if (!convert(Native.Str(a[0]), ref v))
                return 0;
            WriteDouble(a[1], v);
            return 1;
        }

        private static long DirectoryService(long callback, string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return 0;
            Native.SetString(callback, dir);
            return 1;
        }

        // ---- the plug-in core's actions ----

        private void AddCoreActions()
        {
            _actions["load-plugin"] = a =>
                Bool1(Invoke("RegisterLoadPluginInAppDomainFunction", PluginPath(Arg(a, 0)))).ToString().ToLower();
            _actions["load-ext"] = a =>
            {
                ulong token = NewToken();
                bool ok = Bool1(Invoke("RegisterLoadPluginExtensionsInAppDomainFunction", FullPath(Arg(a, 0)), PluginPath(Arg(a, 1)), token));
                string description = TakeString(token);
                return ok.ToString().ToLower() + (ok ? " description " + Quote(description) : "");
            };
            _actions["run-script"] = a =>
                Bool1(Invoke("RegisterRunScriptInAppDomainFunction", FullPath(Arg(a, 0)), PluginPath(Arg(a, 1)), Arg(a, 2, ""))).ToString().ToLower();
            _actions["create-domain"] = a =>
            {
                int id = (int)InvokeIn("RegisterCreateNewAppDomainFunction", -1, Arg(a, 0));
                if (id >= 0)
                    Domain = id;
                return id.ToString();
            };
            _actions["domain"] = a =>
            {
                Domain = int.Parse(Arg(a, 0));
                return Domain.ToString();
            };
            _actions["unload-domain"] = a =>
            {
                int id = a.Length > 0 ? int.Parse(a[0]) : Domain;
                bool ok = Bool1(InvokeIn("RegisterUnloadAppDomainFunction", -1, id));
                if (ok)
                    Native.HostForgetDomain(id);
                if (ok && id == Domain)
                    Domain = DefaultDomain;
                return ok.ToString().ToLower();
            };
        }
    }
}
