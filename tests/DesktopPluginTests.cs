/*
 * Loads the Desktop plug-in into the host before each test and drives it through the host's text
 * commands. The command window tests find the window's form through a private static field. They
 * act on its shell control only through BeginInvoke, which runs the work on the control's own
 * thread, while the test thread serves the host's posted calls so that script calls into the host
 * can finish. Script, permanent-engine and tool tests check what they changed in the host's model
 * and message list. The last tests use the tab-completion and Python wrapper classes directly.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Melmedex.Prireza.DesktopPlugin;
using Melmedex.Prireza.DesktopPlugin.Api;
using Melmedex.Prireza.DesktopPlugin.Shell;
using Melmedex.Prireza.DesktopPlugin.Shell.Gui;
using NUnit.Framework;
using PrirezaHost;

namespace Prireza.Tests
{
    /// <summary>
    /// The Desktop plug-in driven by the stand-in host: the command window (under Xvfb), scripts with
    /// oDesktop, the permanent engine and tool extensions.
    /// </summary>
    [TestFixture]
    public class DesktopPluginTests
    {
        private Host _host;

        [SetUp]
        public void SetUp()
        {
            _host = PluginCoreTests.QuietHost();
            // Every test in the fixture depends on the plug-in being loaded.
            Assert.That(_host.Run("load-plugin " + Host.DesktopPlugin), Is.EqualTo("load-plugin: true"));
        }

        // ---- the command window, through its controls ----

        private CommandShell _shell;

        private CommandShell OpenWindow()
        {
            Assert.That(_host.Run("open-window"), Is.EqualTo("open-window: open"));
            // Reflection reaches a static field of a private nested type; if either is renamed,
            // the lookup gives null and the test fails with a null reference.
            FieldInfo formField = typeof(DesktopPluginMain).GetNestedType("CommandWindowHandler", BindingFlags.NonPublic)
                .GetField("_gIrPyConsoleForm", BindingFlags.NonPublic | BindingFlags.Static);
            Form form = (Form)formField.GetValue(null);
            // The shell is taken to be the form's first control.
            return _shell = (CommandShell)form.Controls[0];
        }

        /// <summary>Runs something on the window's thread while this thread serves the host's posted calls.</summary>
        private string OnWindow(Action<CommandShell> action)
        {
            // A non-null text marks completion. It is set after the catch, so the wait also ends
            // when the action throws.
            string text = null;
            Exception failure = null;
            // BeginInvoke is used rather than Invoke, because Invoke would block this thread while
            // the action may need the posted calls that only this thread serves.
            _shell.BeginInvoke(new Action(() =>
            {
                try { action(_shell); }
                catch (Exception e) { failure = e; }
                text = _shell.Text;
            }));
            DateTime until = DateTime.Now.AddSeconds(20);
            // On a timeout the text stays null, and a null is returned.
            _host.ServePostedCalls(() => text != null || DateTime.Now > until);
            // The window thread's exception is rethrown here so NUnit reports it against the test.
            if (failure != null)
                throw failure;
            return text;
        }

        private static void Key(CommandShell shell, Keys key, bool down)
        {
            // OnKeyDown and OnKeyUp are protected on Control, so reflection calls them to simulate
            // key presses.
            MethodInfo m = typeof(Control).GetMethod(down ? "OnKeyDown" : "OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance);
            m.Invoke(shell, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>Types a line and Enter; returns what the window shows after it.</summary>
        private string Type(string line)
        {
            // Snapshot of the text before typing, so only the new output is returned.
            string before = OnWindow(s => { });
            string after = OnWindow(s =>
            {
                s.SetInputText(line);
                Key(s, Keys.Return, true);
                // The newline that Enter would insert is put in by hand between the simulated down
                // and up events.
                s.SelectedText = "\n";
                Key(s, Keys.Return, false);
            });
            // Cutting at the old length assumes the window only appended text.
            return after.Substring(before.Length).Replace("\r", "");
        }

        [Test]
        public void CommandWindowRunsPythonAndScriptsTheDesktop()
        {
            OpenWindow();
            string banner = OnWindow(s => { });
            Assert.That(banner, Does.StartWith("IronPython 3.4").And.EndWith(">>> "));
            try
            {
                // Output is the echoed input, the result and a fresh prompt.
                Assert.That(Type("1+1"), Is.EqualTo("1+1\n2\n>>> "));
                Type("a = 21");
                Assert.That(Type("a*2"), Does.EndWith("42\n>>> "));
                // A block header gets the "... " continuation prompt. The block runs on the empty
                // line, printing i*a for a = 21: 0, 21, 42.
                Assert.That(Type("for i in range(3):"), Does.EndWith("... "));
                Type("    print(i*a)");
                Assert.That(Type(""), Is.EqualTo("\n0\n21\n42\n>>> "));
                Assert.That(Type("def bad(:"), Does.Contain("SyntaxError").And.EndWith(">>> "));
                Assert.That(Type("print(oDesktop.GetVersion())"), Does.Contain("2026.1 (stand-in)\n>>> "));
                Type("p = oDesktop.NewProject()");
                Assert.That(Type("p.GetName()"), Does.Contain("'Project1'\n>>> "));
                // A line starting with "!" is run as a command, and its output is shown.
                Assert.That(Type("!echo hello"), Does.Contain("hello\n>>> "));

                // Tab completes the last word from the defined names.
                Assert.That(OnWindow(s => { s.SetInputText("oDesk"); Key(s, Keys.Tab, true); }), Does.EndWith(">>> oDesktop"));
                // End moves the caret to the end of the input before completing.
                Assert.That(OnWindow(s => { s.SetInputText("oDesktop.NewP"); Key(s, Keys.End, true); Key(s, Keys.Tab, true); }), Does.EndWith(">>> oDesktop.NewProject"));
                // Up recalls the previous input line.
                Assert.That(OnWindow(s => { s.SetInputText(""); Key(s, Keys.Up, true); }), Does.EndWith(">>> !echo hello"));
                OnWindow(s => s.SetInputText(""));

                // From the host while the window is open: item-deleted drops what was defined since it opened.
                Assert.That(_host.Run("is-window-open"), Is.EqualTo("is-window-open: true"));
                // Names defined since the window opened, such as a, are gone afterwards, while
                // oDesktop still works.
                Assert.That(_host.Run("item-deleted"), Is.EqualTo("item-deleted: notified"));
                Assert.That(Type("a"), Does.Contain("name 'a' is not defined"));
                Assert.That(Type("oDesktop.GetVersion()"), Does.Contain("2026.1"));

                Type("exit");
                DateTime until = DateTime.Now.AddSeconds(20);
                // Exit closes the window on its own thread, so the host's state is polled for up
                // to 20 seconds.
                while (_host.WindowOpen && DateTime.Now < until)
                    Thread.Sleep(100);
                Assert.That(_host.Run("is-window-open"), Is.EqualTo("is-window-open: false"));
            }
            finally
            {
                // Closes the window even when an assertion fails, so later tests start without it.
                _host.Run("close-window");
            }
        }

        [Test]
        public void HostClosesTheWindow()
        {
            OpenWindow();
            Assert.That(_host.Run("close-window"), Is.EqualTo("close-window: closed"));
            Assert.That(_host.Run("is-window-open"), Is.EqualTo("is-window-open: false"));
        }

        // ---- scripts, the permanent engine, tools ----

        [Test]
        public void ScriptFileDrivesTheDesktopAndItsApi()
        {
            // The script reads ScriptArgument, which run-script fills from its third argument,
            // "3mm".
            string script = PluginCoreTests.TempFile("desktop.py",
                "from Melmedex.Prireza.DesktopPlugin.Api import Desktop\n" +
                "p = oDesktop.NewProject('Filter')\n" +
                "d = p.InsertDesign('Planar', 'Stub')\n" +
                "d.SetVariableValue('len', ScriptArgument)\n" +
                "props = Desktop.GetEditorProperties('LocalVariables', 'Stub', '')\n" +
                "ok = Desktop.RunScriptCommand('Set x = 1', '', Desktop.EScriptType.ST_VisualBasic)\n" +
                "ok = ok and Desktop.RunProjectCommand('Save', Desktop.EScriptType.ST_JavaScript, 'Filter')\n" +
                "bad = Desktop.RunProjectCommand('Save', Desktop.EScriptType.ST_VisualBasic, 'Missing')\n" +
                "oPrirezaApplication.GetAppDesktop().NewProject('Second')\n" +
                "Desktop.RunScriptFile('/tmp/prireza-tests/none.vbs', 'a')\n" +
                "print(props['len'], ok, bad, Desktop.GetApplicationName())\n" +
                "assert props['len'] == '3mm' and ok and not bad\n");
            Assert.That(_host.Run("run-script " + script + " " + Host.DesktopPlugin + " 3mm"), Is.EqualTo("run-script: true"));
            // The second project comes from the application object's desktop, which is the same
            // Desktop that oDesktop wraps.
            Assert.That(_host.Application.Desktop.Projects.ConvertAll(p => p.Name), Is.EqualTo(new[] { "Filter", "Second" }));
            // The exact message list shows that the command on the Missing project posts an error,
            // and that RunScriptFile passes both the path and the argument.
            Assert.That(_host.Messages, Is.EqualTo(new[] {
                "[host] VBScript command: Set x = 1 ()", "[host] JavaScript project command: Save",
                "[error] Save: no such project or design", "[host] script file: /tmp/prireza-tests/none.vbs (a)" }));
        }

        [Test]
        public void ScriptTextInThePermanentContextReturnsMarshalledValues()
        {
            // Starts from a fresh permanent engine so no earlier definitions remain.
            _host.Run("dispose-engine");
            Func<string, string, string> run = (variable, text) => _host.Run("run-text " + Host.DesktopPlugin + " " + variable + " \"" + text + "\"");
            // The reply carries the command line and the variable as variant block text: 42 as
            // VARTYPE 3 with the string value '42'.
            Assert.That(run("x", "x = 6*7"), Does.Contain("<PyCommandLine>x = 6*7</PyCommandLine>").And.Contains("VARTYPE=3\n\tStringValue='42'"));
            // 42 / 4 is 10.5 as VT_R8 (5), and x carries over from the previous run.
            Assert.That(run("y", "y = x / 4"), Does.Contain("VARTYPE=5\n\tStringValue='10.5'"), "x is still defined");
            Assert.That(run("s", "s = 'hi'"), Does.Contain("VARTYPE=8\n\tStringValue='hi'"));
            // A list becomes an 8204 array of nested items, and True becomes VARTYPE 11 with the
            // value -1.
            Assert.That(run("l", "l = ['NAME:a', 'b:=', True]"), Does.Contain("VARTYPE=8204").And.Contains("StringValue='NAME:a'").And.Contains("VARTYPE=11\n\t\t\tStringValue='-1'"));
            string obj = run("p", "p = oDesktop.NewProject()");
            Assert.That(obj, Does.Contain("VARTYPE=9"));
            // None gives success with an empty value.
            Assert.That(run("n", "n = None"), Is.EqualTo("run-text: true \"\""));
            // A dict with an int key cannot be mapped, so the run fails and a message is posted.
            Assert.That(run("b", "b = {1: 2}"), Is.EqualTo("run-text: false (none)"));
            Assert.That(_host.Messages, Has.Some.Contains("Unable to map"));
            _host.Run("dispose-engine");
            // Disposing the engine drops y, so reading it fails.
            Assert.That(run("y", "z = y"), Is.EqualTo("run-text: false (none)"));
            Assert.That(_host.Messages, Has.Some.Contains("name 'y' is not defined"));
        }

        [Test]
        public void ToolExtensionIsExecutedWithItsArgument()
        {
            string tool = PluginCoreTests.Example("tool_extension.py");
            Assert.That(_host.Run("load-ext " + tool + " " + Host.DesktopPlugin), Does.StartWith("load-ext: true description \"Example tool"));
            // The tool runs a desktop command with its argument, SaveAll, then posts an info
            // message with the result.
            Assert.That(_host.Run("execute " + tool + " SaveAll"), Is.EqualTo("execute: true"));
            Assert.That(_host.Messages, Is.EqualTo(new[] { "[host] VBScript desktop command: SaveAll", "[info] Prireza stand-in host ran SaveAll: True" }));
            // A path with no registered plug-in fails and posts an error.
            Assert.That(_host.Run("execute /no/tool.py x"), Is.EqualTo("execute: false"));
            // A copy of the tool returning False makes execute report false.
            string failing = PluginCoreTests.TempFile("failing_tool.py", File.ReadAllText(tool).Replace("return ok", "return False"));
            _host.Run("load-ext " + failing + " " + Host.DesktopPlugin);
            Assert.That(_host.Run("execute " + failing + " SaveAll"), Is.EqualTo("execute: false"), "a tool that reports failure");
            Assert.That(_host.Messages, Has.Some.StartsWith("[error] Could not find any plugin registered for \"/no/tool.py\""));
        }

        // ---- rules ----

        [Test]
        public void TabCompletionSplitsTheLastWordAndCyclesThroughMatches()
        {
            // The engine is created directly, with no window.
            DesktopPythonScriptingEngine engine = new DesktopPythonScriptingEngine();
            engine.Execute("class K:\n    alpha = 1\n    alps = 2\n    beta = 3\nk = K()");
            // Case is ignored, since AL matches alpha and alps. Root is everything before the last
            // word, up to and including the dot.
            TabCompletionMatches m = TabCompletionMatches.FindMatches(engine, "print(k.AL");
            Assert.That(m.Root, Is.EqualTo("print(k."));
            // Matching wraps around: the third GetNext gives alpha again, and GetPrevious steps
            // back to alps.
            Assert.That(new[] { m.GetNext(), m.GetNext(), m.GetNext() }, Is.EqualTo(new[] { "alpha", "alps", "alpha" }));
            Assert.That(m.GetPrevious(), Is.EqualTo("alps"));
            // Names starting with __ are left out, so the three matches are alpha, alps and beta.
            Assert.That(TabCompletionMatches.FindMatches(engine, "x = k.").GetNext(), Is.EqualTo("alpha"), "no names starting with __");
            Assert.That(TabCompletionMatches.FindMatches(engine, "x = k.").Count, Is.EqualTo(3));
            Assert.That(TabCompletionMatches.FindMatches(engine, "zzq").Count, Is.EqualTo(0));
            // A leading dot with nothing before it gives no matches.
            Assert.That(TabCompletionMatches.FindMatches(engine, ".x").Count, Is.EqualTo(0));
            // Input ending in a space has no last word, so Root is null.
            Assert.That(TabCompletionMatches.FindMatches(engine, "x = ").Root, Is.Null);
        }

        [Test]
        public void WrapperForPythonRemembersItsScriptLanguage()
        {
            DesktopWrapperForIPy wrapper = new DesktopWrapperForIPy();
            // Without a language set, commands go out as VBScript, and each switch applies to the
            // calls made after it.
            wrapper.RunScriptCommand("a", "");
            wrapper.SetScriptingLanguageToJavascript();
            wrapper.RunScriptCommand("b", "");
            wrapper.SetScriptingLanguageToVBScript();
            wrapper.RunScriptCommand("c", "");
            Assert.That(_host.Messages, Is.EqualTo(new[] { "[host] VBScript command: a ()", "[host] JavaScript command: b ()", "[host] VBScript command: c ()" }));
        }
    }
}
