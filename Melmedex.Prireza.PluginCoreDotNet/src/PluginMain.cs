using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using Melmedex.Prireza.PluginCoreDotNet.Attributes;
using Melmedex.Prireza.PluginCoreDotNet.Interfaces;
using Melmedex.Prireza.PluginCoreDotNet.Scripting;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet.Services;
using AssemblyUtil = Melmedex.Prireza.CoreDotNet.Util.AssemblyUtil;


namespace Melmedex.Prireza.PluginCoreDotNet
{
  /// <summary>
  /// PluginMain class.
  /// PluginMain handles management of plugin loading and specifically also plugin extension loading based on scripts (python and dot net)
  /// "Real" (non extension) plugins are treated just like typical plugin assemblies (DotNet or mixed-mode)
  /// 
  /// </summary>
  public class PluginMain
  {
    //we hold onto some predefined delegates, which we wrap in Delegates. If we don't do we will be converted into temporary Delegates when we Marshal
    // As a result, the Marshalling will hold onto that Delegate, and when the Marshalling is complete, it will Release all its held delegates, which
    // in this case was the only reference, so it will then get garbage collected. The issue is that we pass a Marshalled delegate to C++, but GC expected
    // it to be owned by C++, so it just throws a bad_cast exception when it tries manipulate it. So we hold onto a wrapper delegate to prevent that.
    // this issue applies to every case where you send a DotNet delegate, in all languages.

    /// <summary>
    /// Delegate to wrap to ensure consistent pointer to memory like in managed c++.
    /// </summary>
    private static DllInterfacer.CreateAndInitNewAppDomainFunctor _gCreateNewAppDomainDelegate = CreateNewAppDomainImpl;
    /// <summary>
    /// Delegate to wrap to ensure consistent pointer to memory like in managed c++.
    /// </summary>
    private static DllInterfacer.UnloadAppDomainFunctor _gUnloadAppDomainDelegate = UnloadAppDomainImpl;

    /// <summary>
    /// Delegate to wrap to ensure consistent pointer to memory like in managed c++.
    /// </summary>
    private static DllInterfacer.LoadPluginExtensionsFunctor _gLoadProxiedPluginsDelegate = LoadPluginExtensionsImpl;

    /// <summary>
    /// Delegate to wrap to ensure consistent pointer to memory like in managed c++.
    /// </summary>
    private static DllInterfacer.LoadPluginFunctor _gLoadDirectPluginDelegate = LoadPluginImpl;

    /// <summary>
    /// Delegate to wrap to ensure consistent pointer to memory like in managed c++.
    /// </summary>
    private static DllInterfacer.RunExtensionScriptFunctor _gRunScriptDelegate = RunScriptImpl;

    /// <summary>
    /// Delegate to wrap to ensure consistent pointer to memory like in managed c++.
    /// </summary>
    private static DllInterfacer.RunExtensionScriptTextFunctor _gRunScriptTextDelegate = RunScriptTextImpl;

    private static List<Object> wrappedDelegates = new List<Object>();

    /// <summary>
    /// is Windows based system
    /// </summary>
    private static bool _gIsWindows = Environment.OSVersion.Platform != PlatformID.Unix;

    /// <summary>
    /// map of plugins that have been procesed
    /// </summary>
    private static Dictionary<Assembly, IPlugin> _gPluginMap = new Dictionary<Assembly, IPlugin>();

    /// <summary>
    /// map of AppDomains that have been created by us
    /// </summary>
    private static Dictionary<int, AppDomain> _gCreatedAppDomainMap = new Dictionary<int, AppDomain>();

    /// <summary>
    /// lock to hold when needed while modifying _gCreatedAppDomainMap
    /// </summary>
    private static object _gAppDomainLock = new object();

    /// <summary>
    /// internal init fcn
    /// </summary>
    /// <param name="arg"></param>
    public static void Init(string arg)
    {
      AppDomain.CurrentDomain.AssemblyResolve += DoAssemblyResolve;

      try
      {

        int curAppDomainID = AppDomain.CurrentDomain.Id;


        DllInterfacer.RegisterCreateNewAppDomainFunction(_gCreateNewAppDomainDelegate, wrappedDelegates);

        DllInterfacer.RegisterUnloadAppDomainFunction(_gUnloadAppDomainDelegate, wrappedDelegates);

        DllInterfacer.RegisterLoadPluginInAppDomainFunction(curAppDomainID, _gLoadDirectPluginDelegate, wrappedDelegates);

        DllInterfacer.RegisterLoadProxiedPluginsInAppDomainFunction(curAppDomainID, _gLoadProxiedPluginsDelegate, wrappedDelegates);

        DllInterfacer.RegisterRunScriptInAppDomainFunction(curAppDomainID, _gRunScriptDelegate, wrappedDelegates);

        DllInterfacer.RegisterRunScriptTextInAppDomainFunction(curAppDomainID, _gRunScriptTextDelegate, wrappedDelegates);

        // set up central logging service
        Logger.SetLoggerImpl(new DirectLogger());

        // set up central user messaging service
        UserMessager.SetMessagerImpl(new DirectUserMessager());

      }
      catch (Exception ex)
      {
        NGDesktop.AddErrorMessage(ex, "While initializing PluginCore");
      }

      //load proxy assembly if possible
      _loadPluginFromAssembly(Assembly.GetExecutingAssembly());

    }

    /// <summary>
    /// Create a new AppDomain with the given name.
    /// </summary>
    /// <param name="appDomainName"></param>
    /// <returns>AppDomain.Id, or -1 if creation failed</returns>
    private static int CreateNewAppDomainImpl(string appDomainName)
    {
      try
      {
        AppDomain newAppDomain;
        lock (_gAppDomainLock)
        {
          newAppDomain = AppDomain.CreateDomain(appDomainName);
          newAppDomain.DoCallBack(delegate()
                                  {
                                    Init("");
                                  });
          _gCreatedAppDomainMap[newAppDomain.Id] = newAppDomain;
          return newAppDomain.Id;
        }
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "While creating new ApplicationDomain with name=" + appDomainName);
      }
      return -1;
    }

    /// <summary>
    /// Unload an AppDomain created with CreateNewAppDomainImpl.
    /// </summary>
    /// <param name="appDomainID">AppDomain.Id of domain to unload</param>
    /// <returns>Success (is true even when a ThreadAbortException occurs.)</returns>
    private static bool UnloadAppDomainImpl(int appDomainID)
    {
      if (AppDomain.CurrentDomain.Id == appDomainID)
      {
        NGDesktop.AddErrorMessage("Cannot unload appDomain from within itself! PluginMain.UnloadAppDomainImpl with id=" + appDomainID);
        return false;
      }

      try
      {
        AppDomain targetDomain;

        lock (_gAppDomainLock)
        {
          if (_gCreatedAppDomainMap.TryGetValue(appDomainID, out targetDomain))
          {
            AppDomain.Unload(targetDomain);
            _gCreatedAppDomainMap.Remove(appDomainID);
            return true;
          }

          NGDesktop.AddErrorMessage("PluginMain.UnloadAppDomainImpl.Could not find AppDomain with id=" + appDomainID);
          return false;
        }
      }
      // ignore
      catch (System.Threading.ThreadAbortException) { return true; }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "PluginMain.UnloadAppDomainImpl with id=" + appDomainID);
        return false;
      }
    }

    /// <summary>
    /// Load a plugin assembly from the given path and set up its plugin.
    /// </summary>
    /// <param name="pluginAssemblyPath"></param>
    /// <returns>true if the plugin was loaded</returns>
    private static bool LoadPluginImpl(string pluginAssemblyPath)
    {
      if (pluginAssemblyPath == null || pluginAssemblyPath.Length == 0) {
        return false;
      }

      try
      {
        System.Reflection.Assembly pluginAssembly = AssemblyUtil.VerifyAndLoadFrom(pluginAssemblyPath);
        if (!(_loadPluginFromAssembly(pluginAssembly)))
        {
          throw new Exception("Error loading/setting-up plugin");
        }
        return true;
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "While Loading Plugin Assembly: " + pluginAssemblyPath);
      }

      return false;
    }

    /// <summary>
    /// Load a plugin extension from a python script or a .NET assembly and register it.
    /// </summary>
    /// <param name="pluginContainerPath"></param>
    /// <param name="proxyAssemblyPath"></param>
    /// <param name="retStringToken"></param>
    /// <returns>true if the extension was registered</returns>
    private static bool LoadPluginExtensionsImpl(string pluginContainerPath, string proxyAssemblyPath, ulong retStringToken)
    {
      try
      {
        Assembly pluginAssembly;
        IPlugin plugin;

        if (!(_doLoadPluginAssembly(proxyAssemblyPath, out pluginAssembly, out plugin)))
        {
          return false;
        }

        IPluginExtension pluginExtension = null;

        string ext = Path.GetExtension(pluginContainerPath).Trim().ToUpper();
        if (ext == ".PY")
        {
          pluginExtension = _createIronPythonExtension(pluginContainerPath, pluginAssembly, plugin);
        }
        else
        {
          //dot net plugin
          pluginExtension = _createDotNetExtension(pluginContainerPath);
        }


        if (pluginExtension != null)
        {
          string pluginExtensionDescription = pluginExtension.GetDescription();
          PluginExtensionRegistrar.Instance.RegisterPluginExtension(pluginContainerPath, pluginExtension);

          // NOTE - not necessarly the best way to return the description, we break the metaphor here a bit
          DllInterfacer.SetStringByToken(retStringToken, pluginExtensionDescription);
          return true;
        }
        return false;
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "While loading plugin extension from script: " + pluginContainerPath);
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="proxyAssemblyPath"></param>
    /// <param name="scriptArg"></param>
    /// <returns></returns>
    private static bool RunScriptImpl(string filePath, string proxyAssemblyPath, string scriptArg)
    {
      Assembly pluginAssembly;
      IPlugin plugin;

      if (!(_doLoadPluginAssembly(proxyAssemblyPath, out pluginAssembly, out plugin)))
      {
        return false;
      }

      string ext = Path.GetExtension(filePath).Trim().ToUpper();
      if (ext == ".PY")
      {
        Dictionary<string, object> extraGlobals = new Dictionary<string, object>();
        extraGlobals["ScriptArgument"] = scriptArg;
        try {
          _doRunIrPyScriptFile(filePath, extraGlobals, pluginAssembly, plugin, null);
          return true;
        }
        catch (Exception e)
        {
          NGDesktop.AddErrorMessage(e, "While executing script: " + filePath);
        }
      }
      else {
        NGDesktop.LogError("Internal error. RunScriptImpl called with a non python file");
      }
      return false;
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="proxyAssemblyPath"></param>
    /// <param name="scriptText"></param>
    /// <param name="returnVariableName"></param>
    /// <param name="returnVariableValueStringToken"></param>
    /// <returns></returns>
    private static bool RunScriptTextImpl(string proxyAssemblyPath, string scriptText, string returnVariableName, ulong returnVariableValueStringToken)
    {
      Assembly pluginAssembly;
      IPlugin plugin;
      if (!(_doLoadPluginAssembly(proxyAssemblyPath, out pluginAssembly, out plugin)))
      {
        return false;
      }

      try
      {
        IPermanentScriptingEngineContext permanentContext = plugin != null ? plugin.GetPermanentScriptEngineContext() : null;
        if (permanentContext == null)
        {
          throw new Exception("IPlugin.GetPermanentScriptingContext returned null in RunScriptTextImpl!!");
        }

        IScriptingEngine engine = permanentContext.Engine;
        if (engine == null)
        {
          throw new Exception("PermanentScriptingContext has null Engine in RunScriptTextImpl!!");
        }

        string varValAsMarshalledString = permanentContext.ExecuteScriptTextAndReturnMarshalledValue(scriptText, returnVariableName);
        if (returnVariableName != null && returnVariableName.Length > 0)
        {
          DllInterfacer.SetStringByToken(returnVariableValueStringToken, varValAsMarshalledString);
        }
        return true;
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "While executing scriptText: " + scriptText);
        return false;
      }
    }

    // dot net extensions are way easier.  First we find the type that represents the dot net extension, then we just 
    // create an instance of it.  Since we may have multiples types that are dot net extensions, we just take 
    // the first one (and log an error if more than one are found)
    private static IPluginExtension _createDotNetExtension(string assemblyPath)
    {
      try
      {

        Assembly pluginAssembly = AssemblyUtil.VerifyAndLoadFrom(assemblyPath);
        List<Type> pluginExtensionTypes = _getClassTypeWithAttribute(pluginAssembly, typeof(PluginExtensionAttribute), false);
        if (pluginExtensionTypes == null || pluginExtensionTypes.Count == 0)
        {
          throw new Exception("No valid PluginExtension types found");
        }

        if (pluginExtensionTypes.Count > 1)
        {
          NGDesktop.LogError("DotNet Extension container \"" + assemblyPath + "\" has " + pluginExtensionTypes.Count + " Extension types! Only the first one, \"\"" +
            pluginExtensionTypes[0] + "\" will be used\n");
        }
        return Activator.CreateInstance(pluginExtensionTypes[0]) as IPluginExtension;
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "While creating .NET plugin extensions defined in " + assemblyPath);
      }
      return null;
    }

    // this is the ugly bit, we have to isolate the first "extension" wrapper type type from the .py script
    // we then treat the first one as our extension for invocation purposes
    private static IPluginExtension _createIronPythonExtension(string scriptPath, Assembly proxyAssembly, IPlugin proxy)
    {
      if (_gIsWindows)
        scriptPath = scriptPath.Replace('/', '\\');

      try
      {
        PluginExtensionInstantiator instantiator = new PluginExtensionInstantiator(proxy.GetExtensionScriptClassName());

        _doRunIrPyScriptFile(scriptPath, null, proxyAssembly, proxy, instantiator.InitPluginInstance);

        if (instantiator.Extension == null && instantiator.InitException != null)
        {
          throw instantiator.InitException;
        }

        return instantiator.Extension;
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "While reading extension definition");
      }

      return null;
    }

    /// <summary>
    /// Delegate type for a function to call after a python script is exectued.
    /// The function will receive the scripting engine used to execute the script.
    /// </summary>
    /// <param name="engine"></param>
    public delegate void PostScriptRun(IScriptingEngine engine);

    /// <summary>
    /// Delegate type for a function which can be executed in a scripting engine context.
    /// </summary>
    /// <param name="plugin"></param>
    /// <param name="engine"></param>
    public delegate void ScriptContextFunc(IPlugin plugin, IScriptingEngine engine);

    private static void _doRunIrPyScriptFile(string scriptPath, Dictionary<string, object> extraGlobals,
                                              Assembly proxyAssembly, IPlugin proxy, PostScriptRun postRunDelegate)
    {
      ScriptContextFunc f = delegate(IPlugin plugin, IScriptingEngine engine)
                                {
            
                                  if (proxy != null)
                                  {
                                    proxy.CustomizeEngineForExtensionScriptExecution(engine, scriptPath);
                                  }
                                  engine.ExecuteFile(scriptPath);

                        if (postRunDelegate != null)
                                  {
                                    postRunDelegate(engine);
                                  }
                                };

      _doExecuteInScriptEngine(f, extraGlobals, proxyAssembly, proxy);
    }

    private static void _doExecuteInScriptEngine(ScriptContextFunc func, Dictionary<string, object> extraGlobals, Assembly proxyAssembly, IPlugin proxy)
    {
      IScriptingEngineContext longLivedCtx = null;
      IScriptingEngine engine = null;

      if(proxy != null)
      {
        longLivedCtx = proxy.GetScriptEngineContext();
        engine = longLivedCtx != null ? longLivedCtx.Engine : null;
      }

      if (engine == null)
      {
        engine = new PythonScriptingEngine(null);
      }

      try
      {
        if(proxy != null)
        {
          engine.LoadAssembly(proxyAssembly);
        }
        engine.LoadAssembly(Assembly.GetExecutingAssembly());

        if(extraGlobals != null)
        {
          foreach(KeyValuePair<string, object> p in extraGlobals)
          {
            engine.DefineGlobal(p.Key, p.Value);
          }
        }
        
        func(proxy, engine);
      }
      finally
      {
        if(extraGlobals != null)
        {
          foreach(KeyValuePair<string, object> p in extraGlobals)
          {
            engine.UndefineGlobal(p.Key);
          }
        }
        if (longLivedCtx != null) longLivedCtx.Dispose();
      }
    }

    // attempts to load a plugin from a dll.  We need to check for Plugin attributes and then set up the
    // entry points into the plugin.
    private static bool _loadPluginFromAssembly(Assembly pluginAssembly)
    {
      if (_gPluginMap.ContainsKey(pluginAssembly))
        return true;

      try
      {
        Type t = _getPluginEnforceSingleInstance(pluginAssembly);
        if (t != null)
        {
          IPlugin p = (Activator.CreateInstance(t) as IPlugin);
          if (p != null)
          {
            if (!p.SetupProxyBridge())
            {
              throw new Exception("Failed to setup proxyBridge in plugin" + t);
            }
            _gPluginMap[pluginAssembly] = p;
          }
        }
        else
        {
          NGDesktop.LogDebug(pluginAssembly + " has no ProxyClass! Most likely not decorated with the attribute or not public");
        }
        return true;
      }
      catch (Exception x)
      {
        NGDesktop.AddErrorMessage(x, "While Loading plugin Assembly: " + pluginAssembly);
      }
      return false;
    }

    private static List<Type> _getClassTypeWithAttribute(Assembly assy, Type attributeType, bool throwIfNoneFound)
    {
      List<Type> retValue = new List<Type>();
      Type[] types = assy.GetExportedTypes();

      foreach (Type t in types)
      {
        if (t.IsClass && t.IsDefined(attributeType, false))//false: only look at def on the type, not ancestors
          retValue.Add(t);
      }
      if (throwIfNoneFound && retValue.Count == 0)
      {
        throw new Exception("No types decorated with " + attributeType + " are found in " + assy);
      }
      return retValue;
    }

    private static bool _doLoadPluginAssembly(string pluginAssemblyPath, out Assembly pluginAssembly, out IPlugin plugin)
    {
      pluginAssembly = null;
      plugin = null;
      if (pluginAssemblyPath != null && pluginAssemblyPath.Length > 0)
      {
        try
        {
          pluginAssembly = AssemblyUtil.VerifyAndLoadFrom(pluginAssemblyPath);
          if (!_loadPluginFromAssembly(pluginAssembly))
          {
            throw new Exception("Error setting up proxy bridge");
          }
          _gPluginMap.TryGetValue(pluginAssembly, out plugin); // none for an assembly without a plug-in class
        }
        catch (Exception x)
        {
          NGDesktop.AddErrorMessage(x, "While Loading plugin Assembly: " + pluginAssemblyPath);
          return false;
        }
      }
      return true;//none specified, so there is not an issue
    }

    // a single proxy class should be placed into a plugin assembly, so find it and return its type
    private static Type _getPluginEnforceSingleInstance(Assembly proxyAssembly)
    {
      List<Type> proxyTypes = _getClassTypeWithAttribute(proxyAssembly, typeof(PluginAttribute), false);
      if (proxyTypes.Count > 1)
      {
        List<String> TypeNames = new List<string>();
        foreach (Type t in proxyTypes)
          TypeNames.Add(t.ToString());
        throw new Exception("Expected 1 Plugin type in " + proxyAssembly + " found: " + string.Join(",", TypeNames.ToArray()));
      }
      else if (proxyTypes.Count > 0)
      {
        return proxyTypes[0];
      }
      return null;//legitimately no proxy in there, perhaps it's a plain library for other assemblies
    }

    private static Assembly DoAssemblyResolve(object sender, ResolveEventArgs args)
    {
      int pos = args.Name.IndexOf(",");

      string dllName = (pos == -1) ? args.Name + ".dll" : args.Name.Substring(0, pos) + ".dll";


      string executingDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string targetPath = Path.Combine(executingDir, dllName);

      if (File.Exists(targetPath))
        return Assembly.LoadFile(targetPath);

      return null;
    }

  }
}
