// Stand-in host: the desktop library's services (script commands, properties) and the actions that drive the
// Desktop plug-in: the IronPython command window, the permanent script engine and tool extensions.
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;

namespace PrirezaHost
{
    public partial class Host
    {
        public const string DesktopPlugin = "Melmedex.Prireza.DesktopPlugin.dll";
        private static readonly string[] _languages = { "VBScript", "JavaScript" };

        private void AddDesktopServices()
        {
            _services["GetApplicationName"] = a =>
            {
                Native.SetString(a[0], (string)Application.Call("GetName", new object[0]));
                return 1;
            };
            _services["InitiateScriptHelpSearch"] = a => Record("help search", Native.Str(a[0]));
            _services["RunScriptCmd"] = a => Record(Language(a[2]) + " command", Native.Str(a[0]) + " (" + Native.Str(a[1]) + ")");
            _services["RunDesktopCommand"] = a => Record(Language(a[1]) + " desktop command", Native.Str(a[0]));
            _services["RunProjectCommand"] = a => Target(Native.Str(a[2]), null) == null ? Fail(Native.Str(a[0]))
                : Record(Language(a[1]) + " project command", Native.Str(a[0]));
            _services["RunDefinitionManagerCommand"] = a => Target(Native.Str(a[2]), null) == null ? Fail(Native.Str(a[0]))
                : Record(Language(a[1]) + " definition manager command", Native.Str(a[0]));
            _services["RunDesignCommand"] = a => Target(Native.Str(a[3]), Native.Str(a[2])) == null ? Fail(Native.Str(a[0]))
                : Record(Language(a[1]) + " design command", Native.Str(a[0]));
            _services["RunEditorCommand"] = a => Target(Native.Str(a[4]), Native.Str(a[3])) == null ? Fail(Native.Str(a[0]))
                : Record(Language(a[1]) + " editor command in " + Native.Str(a[2]), Native.Str(a[0]));
            _services["RunModuleCommand"] = a => Target(Native.Str(a[4]), Native.Str(a[3])) == null ? Fail(Native.Str(a[0]))
                : Record(Language(a[1]) + " module command in " + Native.Str(a[2]), Native.Str(a[0]));
            _services["RunScriptFile"] = a =>
            {
                string file = Native.Str(a[0]);
                if (Path.GetExtension(file).ToLower() == ".py")
                    return Invoke("RegisterRunScriptInAppDomainFunction", FullPath(file), PluginPath(DesktopPlugin), Native.Str(a[1]));
                return Record("script file", file + " (" + Native.Str(a[1]) + ")");
            };
            _services["GetAllProperties"] = a =>
            {
                // The object is a design, named by the object name in the given (or active) project.
                HostProject project = Target(Native.Str(a[5]), null);
                string objectName = Native.Str(a[4]);
                HostDesign design = project == null ? null : project.Designs.Find(d => d.Name == (string.IsNullOrEmpty(objectName) ? Native.Str(a[2]) : objectName));
                if (design == null)
                    return 0;
                StringBuilder xml = new StringBuilder("<Properties>");
                foreach (var v in design.Variables)
                    xml.Append("<Property><Name>" + SecurityElement.Escape(v.Key) + "</Name><Value>" + SecurityElement.Escape(v.Value) + "</Value></Property>");
                Native.SetString(a[0], xml.Append("</Properties>").ToString());
                return design.Variables.Count + 1;
            };
        }

        private static string Language(long scriptType)
        {
            int t = (int)scriptType;
            return t >= 0 && t < _languages.Length ? _languages[t] : "script";
        }

        /// <summary>The host's own script engines are not rebuilt: it records what it was given.</summary>
        private long Record(string what, string text)
        {
            string line = "[host] " + what + ": " + text;
            lock (Messages)
                Messages.Add(line);
            Out.WriteLine(line);
            return 1;
        }

        /// <summary>A command for an object that does not exist fails with the host's error message.</summary>
        private long Fail(string command)
        {
            string line = "[error] " + command + ": no such project or design";
            lock (Messages)
                Messages.Add(line);
            Out.WriteLine(line);
            return 0;
        }

        /// <summary>The named (or the active) project, or null; with a design name, null unless it has that design.</summary>
        private HostProject Target(string projectName, string designName)
        {
            HostDesktop desktop = Application.Desktop;
            HostProject project = string.IsNullOrEmpty(projectName) ? desktop.ActiveProject : desktop.Projects.Find(p => p.Name == projectName);
            if (project == null || (!string.IsNullOrEmpty(designName) && !project.Designs.Exists(d => d.Name == designName)))
                return null;
            return project;
        }

        /// <summary>
        /// Whether the plug-in reports its command window open. Asked from a helper thread while this thread
        /// serves posted calls: the window may be waiting on one while the plug-in holds its lock.
        /// </summary>
        public bool WindowOpen
        {
            get
            {
                if (Native.HostGetCallback("RegisterIsCommandWindowOpenedFunction", -1) == IntPtr.Zero)
                    return false;
                bool open = false;
                WhileServing(() => open = ((int)InvokeIn("RegisterIsCommandWindowOpenedFunction", -1)) != 0);
                return open;
            }
        }

        /// <summary>
        /// Calls into the Desktop plug-in from a helper thread while this (the main) thread keeps serving the
        /// calls the command window posts to it, as the host's message loop would.
        /// </summary>
        private void WhileServing(Action action)
        {
            Exception failure = null;
            Thread worker = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { failure = e; }
            });
            worker.Start();
            ServePostedCalls(() => !worker.IsAlive);
            if (failure != null)
                throw failure;
        }

        /// <summary>Keeps serving the command window until it closes.</summary>
        public void ServeUntilWindowCloses()
        {
            while (WindowOpen)
            {
                DateTime next = DateTime.Now.AddMilliseconds(200);
                ServePostedCalls(() => DateTime.Now > next);
            }
        }

        private void AddDesktopActions()
        {
            _actions["open-window"] = a =>
            {
                InvokeIn("RegisterLaunchIronPythonCommandWindowFunction", -1);
                DateTime until = DateTime.Now.AddSeconds(30);
                while (!WindowOpen && DateTime.Now < until)
                {
                    DateTime next = DateTime.Now.AddMilliseconds(100);
                    ServePostedCalls(() => DateTime.Now > next);
                }
                return WindowOpen ? "open" : "did not open";
            };
            _actions["close-window"] = a =>
            {
                WhileServing(() => InvokeIn("RegisterCloseIronPythonCommandWindowFunction", -1));
                return WindowOpen ? "still open" : "closed";
            };
            _actions["is-window-open"] = a => WindowOpen.ToString().ToLower();
            _actions["item-deleted"] = a =>
            {
                WhileServing(() => InvokeIn("RegisterOnDeleteItemInDesktopFunction", -1));
                return "notified";
            };
            _actions["dispose-engine"] = a =>
            {
                WhileServing(() => InvokeIn("RegisterDisposePermanentScriptEngine", -1));
                return "disposed";
            };
            _actions["wait"] = a =>
            {
                DateTime until = DateTime.Now.AddSeconds(double.Parse(Arg(a, 0), System.Globalization.CultureInfo.InvariantCulture));
                ServePostedCalls(() => DateTime.Now > until);
                return "done";
            };
            _actions["run-text"] = a =>
            {
                ulong token = NewToken();
                bool ok = Bool1(Invoke("RegisterRunScriptTextInAppDomainFunction", PluginPath(Arg(a, 0)), Arg(a, 2), Arg(a, 1), token));
                return ok.ToString().ToLower() + " " + Quote(TakeString(token));
            };
            _actions["execute"] = a => Bool1(Invoke("RegisterExecuteFunction", FullPath(Arg(a, 0)), Arg(a, 1, ""))).ToString().ToLower();
        }
    }
}
