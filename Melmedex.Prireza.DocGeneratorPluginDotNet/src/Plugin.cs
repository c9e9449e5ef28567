/*
 * Connects a native document-generator library to managed extension scripts. SetupProxyBridge
 * hands that library seven callbacks, tagged with the current AppDomain id, through the
 * wide-string or the ANSI helper as MarshalUtil.SupportUnicode selects. Each callback looks up the
 * extension registered for the script path it is given and runs one operation on it. It writes any
 * string result into a caller-supplied token, and it turns exceptions into an error message and a
 * false result instead of letting them reach native code.
 * CustomizeEngineForExtensionScriptExecution records the script path and adds Lib folders from the
 * script's directory upward to the engine's Python search path.
 */
using System;
using System.Xml.Xsl;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.IO;
using Melmedex.Prireza.ModulePluginDotNet.Common.API;
using Melmedex.Prireza.ModulePluginDotNet.UDO.Util;
using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet.Util;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Util;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{

  [Melmedex.Prireza.PluginCoreDotNet.Attributes.Plugin]
  public class Plugin : AbstractBasePlugin
  {

    #region Overrides

    /// <summary>
    /// Returns the chosen helper's result, which is true only if all seven native registrations
    /// returned without throwing. The helpers catch their own failures, so this catch handles what
    /// escapes them, such as an exception raised while reading MarshalUtil.SupportUnicode.
    /// </summary>
    public override bool SetupProxyBridge()
    {
      try
      {
        bool rc = false;
        // The flag decides whether native code receives callbacks that marshal strings as UTF-16
        // (LPWStr) or in the ANSI code page (LPStr); both helpers bind the same native entry
        // points to the same managed methods.
        if (MarshalUtil.SupportUnicode)
          rc = g_helperUnicode.SetupProxyBridge();
        else
          rc = g_helperAscii.SetupProxyBridge();

        return rc;
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.SetupProxyBridge");
        return false;
      }
    }

    /// <summary>
    /// The class name this plugin reports for its extension scripts; it is a fixed string.
    /// </summary>
    public override string GetExtensionScriptClassName()
    {
      return "UDDExtension";
    }

    /// <summary>
    /// Stores scriptPath in the static m_ScriptPath before anything else, so it is set even if the
    /// directory scan fails. It then gives the engine a Lib folder for each directory from the
    /// script's own one upward.
    /// </summary>
    public override void CustomizeEngineForExtensionScriptExecution(Melmedex.Prireza.PluginCoreDotNet.Scripting.IScriptingEngine scriptEngine, string scriptPath)
    {
      m_ScriptPath = scriptPath;

      List<string> searchpaths = new List<string>();
      int index = 0;
      try
      {
        FileInfo currentFile = new FileInfo(scriptPath);
        // The walk stops after the directory named UserDefinedDocuments, whose Lib is still added,
        // at the root where Parent is null, or after 100 levels. Example: for a script at
        // R/UserDefinedDocuments/B/s.py it adds B's Lib, then UserDefinedDocuments' Lib, and
        // stops; with no such folder every ancestor up to the root gets a Lib entry.
        for (DirectoryInfo parent = currentFile.Directory;
          index < 100 && null != parent;
          parent = parent.Parent, index++)
        {
          searchpaths.Add(Path.Combine(parent.FullName, "Lib"));
          // CompareTo uses the current culture and is case-sensitive, so only an exact-case folder
          // name ends the walk early.
          if (parent.Name.CompareTo("UserDefinedDocuments") == 0)
            break;
        }
      }
      catch (Exception e)
      {
        // Entries collected before the exception are kept and still added below; an invalid
        // scriptPath that makes FileInfo throw leaves the list empty, so the engine gets no extra
        // paths.
        NGDesktop.LogError(e.Message + " while scanning parent for search paths");
      }

      foreach (string path in searchpaths)
        scriptEngine.AddPythonSearchPath(path);
    }

    #endregion

    #region PluginHelper

    /// <summary>
    /// Registration variant whose delegate types marshal every string argument as a null-terminated
    /// UTF-16 string; all callbacks use the Cdecl convention and return bool as a single byte.
    /// </summary>
    private class PluginHelperUnicode
    {
      /// <summary>
      /// Each import gives native code the AppDomain id and a delegate, which the marshaller turns
      /// into a function pointer that native code can call later.
      /// </summary>
      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterGetUDDNameFunction")]
      private static extern void RegisterGetUDDNameFunction(int appDomainID, GetUDDNameFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterGetUDDDescriptionFunction")]
      private static extern void RegisterGetUDDDescriptionFunction(int appDomainID, GetUDDDescriptionFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterShowDefaultSetupDialogFunction")]
      private static extern void RegisterShowDefaultSetupDialogFunction(int appDomainID, ShowDefaultSetupDialogFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterGetUDDInputParamsFunction")]
      private static extern void RegisterGetUDDInputParamsFunction(int appDomainID, GetUDDInputParamsFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterSetupUDDInputParamsFunction")]
      private static extern void RegisterSetupUDDInputParamsFunction(int appDomainID, SetupUDDInputParamsFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterGenerateFunction")]
      private static extern void RegisterGenerateFunction(int appDomainID, GenerateFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterHandleUDDEventsFunction")]
      private static extern void RegisterHandleUDDEventsFunction(int appDomainID, HandleUDDEventsFunc func);

      /// <summary>
      /// Registers the callbacks one after another in a fixed order. If one throws, the rest are
      /// skipped, the error is reported and false is returned, and registrations made before it are
      /// not undone here.
      /// </summary>
      public bool SetupProxyBridge()
      {
        try
        {
          int appDomainID = AppDomain.CurrentDomain.Id;

          RegisterGetUDDNameFunction(appDomainID, g_getUDDNameDelegate);

          RegisterGetUDDDescriptionFunction(appDomainID, g_getUDDDescriptionDelegate);

          RegisterShowDefaultSetupDialogFunction(appDomainID, g_showDefaultSetupDialogDelegate);

          RegisterGetUDDInputParamsFunction(appDomainID, g_getUDDInputParamsDelegate);

          RegisterSetupUDDInputParamsFunction(appDomainID, g_setupUDDInputParamsDelegate);

          RegisterGenerateFunction(appDomainID, g_generateDelegate);

          RegisterHandleUDDEventsFunction(appDomainID, g_handleUDDEventsDelegate);

          return true;
        }
        catch (Exception e)
        {
          NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.PluginHelperUnicode.SetupProxyBridge");
          return false;
        }
      }
      /// <summary>
      /// Delegates live in static fields so they stay reachable while native code holds the
      /// function pointers made from them; a delegate collected after registration would leave
      /// those pointers invalid. They wrap the static Impl methods of the outer class.
      /// </summary>
      private static GetUDDNameFunc g_getUDDNameDelegate = new GetUDDNameFunc(GetUDDNameFuncImpl);
      private static GetUDDDescriptionFunc g_getUDDDescriptionDelegate = new GetUDDDescriptionFunc(GetUDDDescriptionFuncImpl);
      private static ShowDefaultSetupDialogFunc g_showDefaultSetupDialogDelegate = new ShowDefaultSetupDialogFunc(ShowDefaultSetupDialogFuncImpl);
      private static GetUDDInputParamsFunc g_getUDDInputParamsDelegate = new GetUDDInputParamsFunc(GetUDDInputParamsFuncImpl);
      private static SetupUDDInputParamsFunc g_setupUDDInputParamsDelegate = new SetupUDDInputParamsFunc(SetupUDDInputParamsFuncImpl);
      private static GenerateFunc g_generateDelegate = new GenerateFunc(GenerateFuncImpl);
      private static HandleUDDEventsFunc g_handleUDDEventsDelegate = new HandleUDDEventsFunc(HandleUDDEventsFuncImpl);

      /// <summary>
      /// The UInt64 parameters carry native pointers and tokens as 64-bit integers whatever the
      /// process bitness; the managed side passes them on without dereferencing them here.
      /// </summary>
      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool GenerateFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, [MarshalAs(UnmanagedType.LPWStr)] string uddInputsXML, UInt64 inputPtr, UInt64 inputHelperPtr, [MarshalAs(UnmanagedType.LPWStr)] string outputFile, [MarshalAs(UnmanagedType.LPWStr)] string propListXML, UInt64 progressMonitor);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool GetUDDDescriptionFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool GetUDDInputParamsFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, UInt64 inputHelperPtr, UInt64 destToken);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool GetUDDNameFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 destToken);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool HandleUDDEventsFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, [MarshalAs(UnmanagedType.LPWStr)] string eventTagsXML);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool SetupUDDInputParamsFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, [MarshalAs(UnmanagedType.LPWStr)] string uddInputDefaultsXML, UInt64 inputHelperPtr, UInt64 destToken);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool ShowDefaultSetupDialogFunc([MarshalAs(UnmanagedType.LPWStr)] string extensionFilePath);
    }

    /// <summary>
    /// Same registrations as the wide-string helper, but strings are marshalled as LPStr in the
    /// system ANSI code page, so characters outside that page can be replaced during conversion, in
    /// paths and XML alike.
    /// </summary>
    private class PluginHelperAscii
    {
      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterGetUDDNameFunction")]
      private static extern void RegisterGetUDDNameFunction(int appDomainID, GetUDDNameFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterGetUDDDescriptionFunction")]
      private static extern void RegisterGetUDDDescriptionFunction(int appDomainID, GetUDDDescriptionFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterShowDefaultSetupDialogFunction")]
      private static extern void RegisterShowDefaultSetupDialogFunction(int appDomainID, ShowDefaultSetupDialogFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterGetUDDInputParamsFunction")]
      private static extern void RegisterGetUDDInputParamsFunction(int appDomainID, GetUDDInputParamsFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterSetupUDDInputParamsFunction")]
      private static extern void RegisterSetupUDDInputParamsFunction(int appDomainID, SetupUDDInputParamsFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterGenerateFunction")]
      private static extern void RegisterGenerateFunction(int appDomainID, GenerateFunc func);

      [DllImport("DocGeneratorPlugin", EntryPoint = "RegisterHandleUDDEventsFunction")]
      private static extern void RegisterHandleUDDEventsFunction(int appDomainID, HandleUDDEventsFunc func);

      /// <summary>
      /// Same order and failure handling as the wide-string helper's SetupProxyBridge.
      /// </summary>
      public bool SetupProxyBridge()
      {
        try
        {
          int appDomainID = AppDomain.CurrentDomain.Id;

          RegisterGetUDDNameFunction(appDomainID, g_getUDDNameDelegate);

          RegisterGetUDDDescriptionFunction(appDomainID, g_getUDDDescriptionDelegate);

          RegisterShowDefaultSetupDialogFunction(appDomainID, g_showDefaultSetupDialogDelegate);

          RegisterGetUDDInputParamsFunction(appDomainID, g_getUDDInputParamsDelegate);

          RegisterSetupUDDInputParamsFunction(appDomainID, g_setupUDDInputParamsDelegate);

          RegisterGenerateFunction(appDomainID, g_generateDelegate);

          RegisterHandleUDDEventsFunction(appDomainID, g_handleUDDEventsDelegate);

          return true;
        }
        catch (Exception e)
        {
          NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.PluginHelperAscii.SetupProxyBridge");
          return false;
        }
      }
      /// <summary>
      /// These delegates target the same Impl methods as the wide-string helper's, so both variants
      /// behave alike once strings have been converted.
      /// </summary>
      private static GetUDDNameFunc g_getUDDNameDelegate = new GetUDDNameFunc(GetUDDNameFuncImpl);
      private static GetUDDDescriptionFunc g_getUDDDescriptionDelegate = new GetUDDDescriptionFunc(GetUDDDescriptionFuncImpl);
      private static ShowDefaultSetupDialogFunc g_showDefaultSetupDialogDelegate = new ShowDefaultSetupDialogFunc(ShowDefaultSetupDialogFuncImpl);
      private static GetUDDInputParamsFunc g_getUDDInputParamsDelegate = new GetUDDInputParamsFunc(GetUDDInputParamsFuncImpl);
      private static SetupUDDInputParamsFunc g_setupUDDInputParamsDelegate = new SetupUDDInputParamsFunc(SetupUDDInputParamsFuncImpl);
      private static GenerateFunc g_generateDelegate = new GenerateFunc(GenerateFuncImpl);
      private static HandleUDDEventsFunc g_handleUDDEventsDelegate = new HandleUDDEventsFunc(HandleUDDEventsFuncImpl);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool GenerateFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, [MarshalAs(UnmanagedType.LPStr)] string uddInputsXML, UInt64 inputPtr, UInt64 inputHelperPtr, [MarshalAs(UnmanagedType.LPStr)] string outputFile, [MarshalAs(UnmanagedType.LPStr)] string propListXML, UInt64 progressMonitor);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool GetUDDDescriptionFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool GetUDDInputParamsFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, UInt64 inputHelperPtr, UInt64 destToken);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool GetUDDNameFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 destToken);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool HandleUDDEventsFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, [MarshalAs(UnmanagedType.LPStr)] string eventTagsXML);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool SetupUDDInputParamsFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, [MarshalAs(UnmanagedType.LPStr)] string uddInputDefaultsXML, UInt64 inputHelperPtr, UInt64 destToken);

      [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
      [return: MarshalAs(UnmanagedType.U1)]
      private delegate bool ShowDefaultSetupDialogFunc([MarshalAs(UnmanagedType.LPStr)] string extensionFilePath);
    }

    #endregion

    #region Plugin Methods

    /// <summary>
    /// Pattern shared by every callback: resolve the extension by script path and call it. On any
    /// exception, including one from the lookup, the callback reports it with this method's name as
    /// source and returns false, so nothing propagates into the native caller.
    /// </summary>
    private static bool GetUDDNameFuncImpl(string extensionFilePath, UInt64 destToken)
    {
      try
      {
        IUDDPluginExtension udd = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDDPluginExtension>(extensionFilePath);

        string uddName = udd.GetUDDName();
        // The name reaches native code only through destToken; if the lookup or GetUDDName throws,
        // the token is not written and the caller gets false.
        DllInterfacer.SetStringByToken(destToken, uddName);

        return true;
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GetUDDNameFuncImpl");
        return false;
      }
    }

    private static bool GetUDDDescriptionFuncImpl(string extensionFilePath, UInt64 destToken)
    {
      try
      {
        IUDDPluginExtension udd = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDDPluginExtension>(extensionFilePath);

        string uddDescription = udd.GetUDDDescription();
        // Same token hand-off as GetUDDNameFuncImpl, carrying the description instead.
        DllInterfacer.SetStringByToken(destToken, uddDescription);

        return true;
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GetUDDDescriptionFuncImpl");
        return false;
      }
    }

    private static bool ShowDefaultSetupDialogFuncImpl(string extensionFilePath)
    {
      try
      {
        IUDDPluginExtension udd = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDDPluginExtension>(extensionFilePath);
        // The extension's own result is returned, so false can mean either that the extension
        // returned false or that an exception was caught; the caller cannot tell the two apart.
        return udd.ShowDefaultSetupDialog();
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.ShowDefaultSetupDialogFuncImpl");
        return false;
      }
    }

    private static bool GetUDDInputParamsFuncImpl(string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, UInt64 inputHelperPtr, UInt64 destToken)
    {
      try
      {
        IUDDPluginExtension udd = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDDPluginExtension>(extensionFilePath);

        // The context built from both host IDispatch pointers and the extension is disposed when
        // the block exits, whether the extension returns normally or throws.
        using (UDDApiCallContext ctxt = UDDApiCallContext.ScopeContext(appCtxtDispatchPtr, designCtxtDispatchPtr, udd))
        {
          UDDInputHelper helper = new UDDInputHelper(inputHelperPtr);

          List<UDDInputParams> inputs = new List<UDDInputParams>();
          // The list is serialized and written to destToken even when the extension returns false,
          // so the caller receives whatever entries were added before it did; rc only signals that
          // outcome.
          bool rc = udd.GetUDDInputParams(helper, inputs);

          UDDInputParamsListBlock block = new UDDInputParamsListBlock(inputs);
          string xml = block.ToString();
          DllInterfacer.SetStringByToken(destToken, xml);

          return rc;
        }
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GetUDDInputParamsFuncImpl");
        return false;
      }
    }

    private static bool SetupUDDInputParamsFuncImpl(string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, string uddInputDefaultsXML, UInt64 inputHelperPtr, UInt64 destToken)
    {
      try
      {
        IUDDPluginExtension udd = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDDPluginExtension>(extensionFilePath);

        using (UDDApiCallContext ctxt = UDDApiCallContext.ScopeContext(appCtxtDispatchPtr, designCtxtDispatchPtr, udd))
        {
          UDDInputHelper helper = new UDDInputHelper(inputHelperPtr);

          List<UDDInputParams> inputs;
          // Null and empty XML both start the extension with an empty list; otherwise the defaults
          // are parsed into the list it will edit.
          if (null == uddInputDefaultsXML || 0 == uddInputDefaultsXML.Length)
          {
            inputs = new List<UDDInputParams>();
          }
          else
          {
            UDDXmlUtil.GetUDDInputParamsFromXml(uddInputDefaultsXML, out inputs);
          }

          // The list as it stands after the extension's call, not the parsed defaults, is
          // serialized back, so changes the extension made in place reach the caller.
          bool rc = udd.SetupUDDInputParams(helper, inputs);

          UDDInputParamsListBlock block = new UDDInputParamsListBlock(inputs);
          string xml = block.ToString();
          DllInterfacer.SetStringByToken(destToken, xml);

          return rc;
        }
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.SetupUDDInputParamsFuncImpl");
        return false;
      }
    }

    private static bool GenerateFuncImpl(string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, string uddInputsXML, UInt64 inputPtr, UInt64 inputHelperPtr, string outputFile, string propListXML, UInt64 progressMonitorPtr)
    {
      try
      {
        IUDDPluginExtension udd = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDDPluginExtension>(extensionFilePath);

        using (UDDApiCallContext ctxt = UDDApiCallContext.ScopeContext(appCtxtDispatchPtr, designCtxtDispatchPtr, udd))
        {
          UDDInputHelper helper = new UDDInputHelper(inputHelperPtr);
          // Here the helper is stored on the extension rather than passed as an argument, and it
          // is set before inputs are parsed and generation starts.
          udd.SetUDDInputHelper(helper);
          List<UDDInputData> inputs;
          // Inputs come from the XML together with the native pointer inputPtr.
          UDDXmlUtil.GetUDDInputsFromXml(uddInputsXML, inputPtr, out inputs);

          PropList parameters = xmlUtil.GetPropListFromXML(propListXML);

          // The schema, the HTML and PDF style sheets and the FOP executable are all asked of the
          // extension and passed to the generator together with outputFile and the parsed property
          // list.
          string uddSchema = udd.GetUDDSchema();

          string styleSheetHtml = udd.GetUDDStyleSheetForHtml();
          string styleSheetPdf = udd.GetUDDStyleSheetForPdf();
          string fopExecutable = udd.GetFopExecutable();

          IUDDGenerator generator = new UDDGenerator(extensionFilePath, outputFile, parameters, uddSchema, styleSheetHtml, styleSheetPdf, fopExecutable);
          // The extension drives generation with the generator and a wrapper around the native
          // progress-monitor pointer; its result is returned unchanged.
          bool result = udd.Generate(inputs, generator, new ProgressMonitorWrapper(progressMonitorPtr));

          return result;
        }
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.GenerateFuncImpl");
        return false;
      }
    }

    private static bool HandleUDDEventsFuncImpl(string extensionFilePath, UInt64 appCtxtDispatchPtr, UInt64 designCtxtDispatchPtr, string eventTagsXML)
    {
      try
      {
        IUDDPluginExtension udd = PluginExtensionRegistrar.Instance.GetPluginExtensionThrow<IUDDPluginExtension>(extensionFilePath);

        using (UDDApiCallContext ctxt = UDDApiCallContext.ScopeContext(appCtxtDispatchPtr, designCtxtDispatchPtr, udd))
        {
          // Event tags arrive as one XML string and become a list before the extension sees them;
          // true means only that no exception escaped.
          List<string> eventTags = MarshalUtil.XMLStringToList(eventTagsXML);
          udd.HandleUDDEvents(eventTags);

          return true;
        }
      }
      catch (Exception e)
      {
        NGDesktop.AddErrorMessage(e, "Melmedex.Prireza.DocGeneratorPluginDotNet.Plugin.HandleUDDEventsFuncImpl");
        return false;
      }
    }

    #endregion

    #region Memebers

    //To prevent GC, so we must hold this at outside
    private static PluginHelperUnicode g_helperUnicode = new PluginHelperUnicode();
    /// <summary>
    /// Both helpers are created with the class, though SetupProxyBridge uses only one of them.
    /// </summary>
    private static PluginHelperAscii g_helperAscii = new PluginHelperAscii();

    public static System.Xml.Xsl.XslCompiledTransform m_HtmlTransformObject; // make the xsl transformation in memory static
    public static System.Xml.Xsl.XslCompiledTransform m_FoTransformObject; // make the xsl transformation in memory static
    /// <summary>
    /// Overwritten by each CustomizeEngineForExtensionScriptExecution call, so it holds the most
    /// recent script path for every user of the class.
    /// </summary>
    public static string m_ScriptPath;

    #endregion
  }
}
