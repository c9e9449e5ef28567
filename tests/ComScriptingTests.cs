/*
 * Runs the COM layer end to end against the host's object model. SetUp opens a fresh object scope,
 * creates the Desktop object in it and gives the wrapper to a Python engine as oDesktop. TearDown
 * releases the scope so handles do not carry over into other tests. Python calls go through the
 * wrapper to the P/Invoke proxy: arguments are checked against the object's dispatch definition,
 * and results are converted back into Python values. A forwarding mechanism replays the marshalled
 * proxy's calls onto the P/Invoke proxy, so the two paths can be compared call by call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Melmedex.Prireza.CoreCOMScripting.COM;
using Melmedex.Prireza.CoreCOMScripting.Communication;
using Melmedex.Prireza.CoreCOMScripting.Util;
using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.PluginCoreDotNet.Scripting;
using NUnit.Framework;
using PrirezaHost;

namespace Prireza.Tests
{
    /// <summary>
    /// The COM scripting layer against the stand-in host's objects, from C# and from IronPython.
    /// </summary>
    [TestFixture]
    public class ComScriptingTests
    {
        private Host _host;
        /// <summary>
        /// Scope that owns every handle created during a test; TearDown releases it.
        /// </summary>
        private int _scope;
        private ADispatchWrapper _desktop;
        private PythonScriptingEngine _engine;

        [SetUp]
        public void SetUp()
        {
            _host = PluginCoreTests.QuietHost();
            _scope = COMUtil.GetNewCOMObjectScope(COMUtil.PInvokeProxyAPI);
            // Creating the object also fetches its dispatch definition, which later argument
            // checks and dir() rely on.
            _desktop = COMUtil.CreateObject(COMUtil.PInvokeProxyAPI, _scope, "PrirezaHost.Desktop");
            _engine = new PythonScriptingEngine(null);
            // Scripts reach the host only through this global.
            _engine.DefineGlobal("oDesktop", _desktop);
        }

        [TearDown]
        public void TearDown()
        {
            COMUtil.ReleaseCOMObjectScope(COMUtil.PInvokeProxyAPI, _scope);
        }

        /// <summary>
        /// Python statements return nothing, so the expression is assigned to the global __result
        /// and read back. Eval("1+1") stores 2 and returns it.
        /// </summary>
        private object Eval(string expression)
        {
            _engine.Execute("__result = " + expression);
            return _engine.GetGlobal<object>("__result");
        }

        [Test]
        public void CreateObjectGivesAWrapperOrSaysNotRegistered()
        {
            Assert.That(_desktop.ScopeID, Is.EqualTo(_scope));
            // The handle resolves to the very Desktop instance in the host's model.
            Assert.That(_host.Lookup(_scope, _desktop.DispatchHandle), Is.SameAs(_host.Application.Desktop));
            // A wrapper's text is its handle number.
            Assert.That(_desktop.ToString(), Is.EqualTo(_desktop.DispatchHandle.ToString()));
            Assert.That(() => COMUtil.CreateObject(COMUtil.PInvokeProxyAPI, _scope, "No.Such.Object"),
                Throws.Exception.With.Message.EqualTo("Could not create IDispatch for progID=No.Such.Object. Not registered?"));
        }

        [Test]
        public void PythonCallsHostMethodsWithArgumentsAndGetsValuesBack()
        {
            Assert.That(Eval("oDesktop.GetVersion()"), Is.EqualTo("2026.1 (stand-in)"));
            // A NewProject call without a name gets the default "Project1", and the named one
            // keeps "Antenna"; both stay open for the assertions below.
            _engine.Execute("p = oDesktop.NewProject()\nq = oDesktop.NewProject('Antenna')\nd = q.InsertDesign('Planar', 'Horn')\n" +
                            "d.SetVariableValue('w', '2.5mm')\nq.SetModified(False)");
            Assert.That(Eval("p.GetName()"), Is.EqualTo("Project1"));
            Assert.That(Eval("q.IsModified()"), Is.EqualTo(false));
            // GetProjects comes back as a Python-iterable list of wrappers, in creation order.
            Assert.That(Eval("str([x.GetName() for x in oDesktop.GetProjects()])"), Is.EqualTo("['Project1', 'Antenna']"));
            Assert.That(Eval("oDesktop.GetActiveProject().GetDesigns()[0].GetVariableValue('w')"), Is.EqualTo("2.5mm"));
            Assert.That(Eval("str(d.GetVariables())"), Is.EqualTo("['w']"));
            // Closing by name changes the host's model itself, which is checked directly rather
            // than through Python.
            _engine.Execute("oDesktop.CloseProject('Project1')");
            Assert.That(_host.Application.Desktop.Projects.Select(x => x.Name), Is.EqualTo(new[] { "Antenna" }));
            // dir() on a wrapper lists the function names from its definition.
            Assert.That(Eval("'NewProject' in dir(oDesktop) and 'GetVersion' in dir(oDesktop)"), Is.EqualTo(true));
            Assert.That(_engine.GetDefinedSymbols("oDesktop"), Has.Member("GetActiveProject"));
        }

        [Test]
        public void WrongArgumentsGiveTheCodesMessages()
        {
            _engine.Execute("p = oDesktop.NewProject()");
            // The message quotes the signature from the definition and both counts: 1 argument for
            // 2 required parameters.
            Assert.That(() => _engine.Execute("p.InsertDesign('Planar')"),
                Throws.InstanceOf<ScriptingException>().With.Message.Contains("InsertDesign(string designType, string designName) -> IDispatch expects at least 2 arguments. 1 arguments provided"));
            // 'maybe' cannot become a bool, and the message names the parameter and its expected
            // type.
            Assert.That(() => _engine.Execute("p.SetModified('maybe')"),
                Throws.InstanceOf<ScriptingException>().With.Message.Contains("\"maybe\" for Parameter \"modified\" is not of expected type bool"));
            // An unknown method is reported like a Python missing attribute, under the type name
            // 'IDispatch'.
            Assert.That(() => _engine.Execute("oDesktop.NoSuchMethod()"),
                Throws.InstanceOf<ScriptingException>().With.Message.Contains("'IDispatch' object has no attribute 'NoSuchMethod'"));
            // hasattr agrees: false for the unknown name and true for GetVersion, so the whole
            // expression is false.
            Assert.That(Eval("hasattr(oDesktop, 'NoSuchMethod') or not hasattr(oDesktop, 'GetVersion')"), Is.EqualTo(false));
            // Arguments beyond the signature's parameter count are refused as well.
            Assert.That(() => _engine.Execute("oDesktop.GetVersion(1, 2)"),
                Throws.InstanceOf<ScriptingException>().With.Message.Contains("expects no more than 0 arguments"));
        }

        [Test]
        public void DictAndListArgumentsArePackedAsNestedVariantArrays()
        {
            // In a dict, the NAME key becomes "NAME:AllTabs" first. Other keys become "key:="
            // followed by their value, and a nested dict becomes a nested list. "Value#N" keys
            // lose their suffix and follow N numerically: #1 'a', #2 'c', #10 'b'. Inner comes
            // before the Value entries here, although it was given last.
            _engine.Execute("d = oDesktop.NewProject().InsertDesign('Planar', 'D1')\n" +
                            "d.ChangeProperty({'NAME': 'AllTabs', 'Value#10': 'b', 'Value#1': 'a', 'Value#2': 'c', 'Inner': {'On': True}})\n" +
                            "last = d.GetLastChange()\n" +
                            "d.ChangeProperty(['NAME:Edit', 'Count:=', 3, ['NAME:Sub', 'x:=', '1mm']])");
            Assert.That(Eval("str(last)"), Is.EqualTo("['NAME:AllTabs', 'Inner:=', ['On:=', True], 'Value:=', 'a', 'Value:=', 'c', 'Value:=', 'b']"));
            // A list argument reaches the host unchanged, as nested object arrays.
            Assert.That(_host.Application.Desktop.ActiveProject.Designs[0].LastChange, Is.EqualTo(new object[] {
                "NAME:Edit", "Count:=", 3, new object[] { "NAME:Sub", "x:=", "1mm" } }));
            // A dict with a non-string key is refused.
            Assert.That(() => _engine.Execute("d.ChangeProperty({1: 'x'})"), Throws.Exception.With.Message.Contains("only have string keys"));
        }

        [Test]
        public void CallsFromTheCommandWindowThreadRunOnTheMainThreadAndTheirFailureIsReturned()
        {
            // Null means the call has not finished yet; the serving loop below stops once this is
            // set.
            bool? result = null;
            int ranOn = -1;
            Thread window = new Thread(() =>
            {
                // Marking this thread as the command window thread makes ExecuteFunction post the
                // delegate to the main thread instead of running it here.
                CommandWndThreadHandler.CommandWndThreadID = Thread.CurrentThread.ManagedThreadId;
                result = CommandWndThreadHandler.ExecuteFunction(() =>
                {
                    ranOn = Thread.CurrentThread.ManagedThreadId;
                    throw new InvalidOperationException("failed on the main thread");
                });
            });
            window.IsBackground = true;
            window.Start();
            DateTime until = DateTime.Now.AddSeconds(10);
            // The test thread acts as the main thread by serving posted calls until a result
            // arrives or 10 seconds pass, so a hang cannot block the run.
            _host.ServePostedCalls(() => result != null || DateTime.Now > until);
            // The id is reset so later tests do not treat some thread as the command window
            // thread.
            CommandWndThreadHandler.CommandWndThreadID = -1;
            Assert.That(ranOn, Is.EqualTo(Thread.CurrentThread.ManagedThreadId));
            // The exception does not reach the calling thread: ExecuteFunction returns false, and
            // the message lands in the host's list.
            Assert.That(result, Is.False);
            Assert.That(_host.Messages.Last(), Does.Contain("failed on the main thread"));
        }

        /// <summary>Forwards marshalled calls to the host through the same entry points the P/Invoke proxy uses.</summary>
        private class ForwardingMechanism : ICallMarshalMechanism
        {
            /// <summary>
            /// Names of the marshalled calls, in the order received, for comparison with the
            /// expected sequence.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public bool Execute(string marshalledArgument, out XmlNode marshalledResponse)
            {
                // The argument is block text. Its name picks the proxy entry point, and Value
                // reads a named field as a string.
                BlockNode call = BlockNode.Parse(marshalledArgument);
                Calls.Add(call.Name);
                ICOMProxyAPI p = COMUtil.PInvokeProxyAPI;
                // Parses integer fields such as ScopeID and DispatchID.
                Func<string, int> i = k => int.Parse(call.Value(k));
                // Calls with no result leave the body empty, so the response carries only
                // CallStatus.
                string body = "";
                switch (call.Name)
                {
                    case "CreateNewCOMObjectScope": body = "<ScopeID>" + p.CreateNewCOMObjectScope() + "</ScopeID>"; break;
                    case "ReleaseCOMObjectScope": p.ReleaseCOMObjectScope(i("ScopeID")); break;
                    case "GetIDispatchForProgID": body = "<DispatchID>" + p.GetIDispatchForProgID(i("ScopeID"), call.Value("ProgID")) + "</DispatchID>"; break;
                    case "ReleaseIDispatch": p.ReleaseIDispatch(i("ScopeID"), i("DispatchID")); break;
                    case "GetIDispatchDefinition":
                        string xml;
                        p.GetIDispatchDefinition(i("ScopeID"), i("DispatchID"), out xml);
                        body = xml;
                        break;
                    // Any other name is still answered as successful, with an empty body.
                    default: break;
                }
                XmlDocument doc = new XmlDocument();
                // The marshalled proxy reads ScopeID, DispatchID or the definition XML from inside
                // this Response element.
                doc.LoadXml("<Response><CallStatus>true</CallStatus>" + body + "</Response>");
                marshalledResponse = doc.DocumentElement;
                return true;
            }
        }

        [Test]
        public void MarshaledProxyPerformsTheSameCalls()
        {
            ForwardingMechanism mechanism = new ForwardingMechanism();
            MarshaledCOMProxyAPI proxy = new MarshaledCOMProxyAPI(mechanism);
            // Every call in this test goes through the marshalled proxy, and each reaches the
            // mechanism.
            int scope = COMUtil.GetNewCOMObjectScope(proxy);
            ADispatchWrapper app = COMUtil.CreateObject(proxy, scope, "PrirezaHost.Application");
            Assert.That(_host.Lookup(scope, app.DispatchHandle), Is.SameAs(_host.Application));
            // The definition is also fetched over the marshalled path; this is the
            // GetIDispatchDefinition entry in the expected call list.
            Assert.That(app.Definition.FunctionNames, Is.EqualTo(new[] { "GetAppDesktop", "GetName" }));
            app.Dispose();
            // Dispose releases the handle in the host, so the lookup then finds nothing.
            Assert.That(_host.Lookup(scope, app.DispatchHandle), Is.Null);
            COMUtil.ReleaseCOMObjectScope(proxy, scope);
            // Exactly five calls, in this order. CreateObject makes two of them: first the handle,
            // then the definition.
            Assert.That(mechanism.Calls, Is.EqualTo(new[] { "CreateNewCOMObjectScope", "GetIDispatchForProgID", "GetIDispatchDefinition", "ReleaseIDispatch", "ReleaseCOMObjectScope" }));
        }

        [Test]
        public void ReleasingAScopeReleasesItsHandlesAndAReleasedWrapperIsNotUsedAgain()
        {
            _engine.Execute("p = oDesktop.NewProject()");
            ADispatchWrapper project = _engine.GetGlobal<ADispatchWrapper>("p");
            // Two handles are counted: the desktop and the new project.
            Assert.That(_host.HandleCount(_scope), Is.EqualTo(2));
            project.Dispose();
            // A second Dispose does not release again; the count falls once, from 2 to 1.
            project.Dispose();
            Assert.That(_host.HandleCount(_scope), Is.EqualTo(1));
            string xml;
            Assert.That(COMUtil.PInvokeProxyAPI.GetIDispatchDefinition(_scope, project.DispatchHandle, out xml), Is.False, "a released handle has no definition");
            // The script gets an error mentioning "released" rather than a call on the old handle.
            Assert.That(() => _engine.Execute("p.GetName()"), Throws.Exception.With.Message.Contains("released"));
            COMUtil.ReleaseCOMObjectScope(COMUtil.PInvokeProxyAPI, _scope);
            // Releasing the scope drops the desktop handle that remained.
            Assert.That(_host.HandleCount(_scope), Is.EqualTo(0));
            // The desktop wrapper cannot be used once its scope is gone.
            Assert.That(() => _desktop.Invoke("GetVersion", new object[0]), Throws.Exception);
        }
    }
}
