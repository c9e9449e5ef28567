/*
 * Asks the native DocGeneratorPlugin library for details of user-defined solutions, through the
 * input object pointer given at construction. Each query makes a ReturnValueCapturer, wraps its
 * SetString in a callback delegate and passes it to the Unicode or ASCII entry point, as
 * MarshalUtil.SupportUnicode selects. The native side sends back its result by calling that
 * delegate. The captured string is then parsed: solution and context names become XML-derived
 * lists, parameters a PropList, and probes and variable values string dictionaries, while the
 * script file name is returned as is. A null result is logged but still passed on.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;
using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;

using Melmedex.Prireza.ModulePluginDotNet.Common.API;
using Melmedex.Prireza.ModulePluginDotNet.UDO.Util;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Util;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
 { 
     public class UDDInputHelper : API.Interfaces.IUDDInputHelper
     {
         /// <summary>
         /// Native input object handle, passed as the first argument of every native call.
         /// </summary>
         protected System.UInt64 m_inputObjPtr;

         public UDDInputHelper(System.UInt64 objPtr) 
         {
             m_inputObjPtr = objPtr;
         }

         // User Defined Solutions
         public IList<string> UDSolutionNames() {
             // The capturer keeps the string that the native code hands to the callback.
             ReturnValueCapturer capture = new ReturnValueCapturer();                
             // The flag chooses which binding class is called; both bind the same entry point
             // names and differ only in how strings and delegates are marshalled.
             if (MarshalUtil.SupportUnicode) {
                 MarshalUtil.SetUnicodeStringReturnValue fnPtr = new MarshalUtil.SetUnicodeStringReturnValue(capture.SetString);
                 // The bool returned by the native call is ignored; the captured string alone
                 // decides what comes back.
                 UnicodeApi.IUDDInputHelper_GetUDSSolutions(m_inputObjPtr, fnPtr);
             }
             else {
                 MarshalUtil.SetAsciiStringReturnValue fnPtr = new MarshalUtil.SetAsciiStringReturnValue(capture.SetString);
                 AsciiApi.IUDDInputHelper_GetUDSSolutions(m_inputObjPtr, fnPtr);
             }

             // A null result is logged but causes no early return, so the null reaches
             // XMLStringToList.
             if (capture.StringReturnValue == null)
                 NGDesktop.LogError("Got null for UDSolutionNames \n");

             return MarshalUtil.XMLStringToList(capture.StringReturnValue);
         }

         public IList<string> UDSContextNames(string solutionName) {
             ReturnValueCapturer capture = new ReturnValueCapturer();                
             if( MarshalUtil.SupportUnicode)
             {
                 MarshalUtil.SetUnicodeStringReturnValue fnPtr = new MarshalUtil.SetUnicodeStringReturnValue(capture.SetString);                                     
                 // Here solutionName is marshalled as a UTF-16 string; the ASCII branch marshals
                 // it as an ANSI string.
                 UnicodeApi.IUDDInputHelper_GetUDSContextNames(m_inputObjPtr, fnPtr, solutionName);
             }
             else {
                 MarshalUtil.SetAsciiStringReturnValue fnPtr = new MarshalUtil.SetAsciiStringReturnValue(capture.SetString);
                 AsciiApi.IUDDInputHelper_GetUDSContextNames(m_inputObjPtr, fnPtr, solutionName);
             }

             if (capture.StringReturnValue == null)
                 NGDesktop.LogError("Got null for UDSContextNames \n");

             return MarshalUtil.XMLStringToList(capture.StringReturnValue);
         }

	     public string UDSScriptFileName(string solutionName) { 
             ReturnValueCapturer capture = new ReturnValueCapturer();                
             if( MarshalUtil.SupportUnicode)
             {
                 MarshalUtil.SetUnicodeStringReturnValue fnPtr = new MarshalUtil.SetUnicodeStringReturnValue(capture.SetString);                                     
                 UnicodeApi.IUDDInputHelper_GetUDSScriptFileName(m_inputObjPtr, fnPtr, solutionName);
             }
             else {
                 MarshalUtil.SetAsciiStringReturnValue fnPtr = new MarshalUtil.SetAsciiStringReturnValue(capture.SetString);
                 AsciiApi.IUDDInputHelper_GetUDSScriptFileName(m_inputObjPtr, fnPtr, solutionName);
             }

             if (capture.StringReturnValue == null)
                 NGDesktop.LogError("Got null for UDSScriptFileName \n");

             // Unlike the other queries, the script file name is returned unparsed, so the caller
             // may receive null.
             return capture.StringReturnValue;
        }

	     // Get parameters directly defined in an open user-defined solution (ie., does not exist in the project)
         public PropList UDSParameters(string solutionName) {
             ReturnValueCapturer capture = new ReturnValueCapturer();
             if (MarshalUtil.SupportUnicode) {
                 MarshalUtil.SetUnicodeStringReturnValue fnPtr = new MarshalUtil.SetUnicodeStringReturnValue(capture.SetString);
                 UnicodeApi.IUDDInputHelper_GetUDSParameters(m_inputObjPtr, fnPtr, solutionName);
             }
             else {                
                 MarshalUtil.SetAsciiStringReturnValue fnPtr = new MarshalUtil.SetAsciiStringReturnValue(capture.SetString);
                 AsciiApi.IUDDInputHelper_GetUDSParameters(m_inputObjPtr, fnPtr, solutionName);
             }

             if (capture.StringReturnValue == null)
                 NGDesktop.LogError("Got null for UDSParameters \n");

             // Parameters are parsed by xmlUtil into a PropList rather than into a list or
             // dictionary.
             return xmlUtil.GetPropListFromXML(capture.StringReturnValue);
         }

         // Get probe to path mapping in an open user-defined solution
         public IDictionary<string, string> UDSProbes(string solutionName) {
             ReturnValueCapturer capture = new ReturnValueCapturer();
             if (MarshalUtil.SupportUnicode) {
                 MarshalUtil.SetUnicodeStringReturnValue fnPtr = new MarshalUtil.SetUnicodeStringReturnValue(capture.SetString);
                 UnicodeApi.IUDDInputHelper_GetUDSProbes(m_inputObjPtr, fnPtr, solutionName);
             }
             else {
                 MarshalUtil.SetAsciiStringReturnValue fnPtr = new MarshalUtil.SetAsciiStringReturnValue(capture.SetString);
                 AsciiApi.IUDDInputHelper_GetUDSProbes(m_inputObjPtr, fnPtr, solutionName);
             }

             if (capture.StringReturnValue == null)
                 NGDesktop.LogError("Got null for UDSProbes \n");

             // Probes go through the Ex dictionary parser from UDDXmlUtil, while variable values
             // use MarshalUtil's parser.
             return UDDXmlUtil.XMLStringToStringStringDictionaryEx(capture.StringReturnValue);
         }

         // Get variable values in an open user-defined solution
         public IDictionary<string, string> UDSVariableValues(string solutionName) {
             ReturnValueCapturer capture = new ReturnValueCapturer();
             if (MarshalUtil.SupportUnicode) {
                 MarshalUtil.SetUnicodeStringReturnValue fnPtr = new MarshalUtil.SetUnicodeStringReturnValue(capture.SetString);
                 UnicodeApi.IUDDInputHelper_GetUDSVariableValues(m_inputObjPtr, fnPtr, solutionName);
             }
             else {
                 MarshalUtil.SetAsciiStringReturnValue fnPtr = new MarshalUtil.SetAsciiStringReturnValue(capture.SetString);
                 AsciiApi.IUDDInputHelper_GetUDSVariableValues(m_inputObjPtr, fnPtr, solutionName);
             }

             if (capture.StringReturnValue == null)
                 NGDesktop.LogError("Got null for UDSVariableValues \n");

             // The captured XML becomes a string-to-string dictionary through MarshalUtil's
             // parser.
             return MarshalUtil.XMLStringToStringStringDictionary(capture.StringReturnValue);
         }

         /// <summary>
         /// Bindings with LPWStr string arguments and Unicode callback delegates, used when
         /// SupportUnicode is true.
         /// </summary>
         private class UnicodeApi
         {
             /// <summary>
             /// Each entry point takes the input pointer and a callback; every entry except the
             /// solutions query also takes a solution name.
             /// </summary>
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSSolutions")]
             public extern static bool IUDDInputHelper_GetUDSSolutions(System.UInt64 uddInputPtr, MarshalUtil.SetUnicodeStringReturnValue dataXmlSetFuncPtr);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSContextNames")]
             public extern static bool IUDDInputHelper_GetUDSContextNames(System.UInt64 uddInputPtr, MarshalUtil.SetUnicodeStringReturnValue dataXmlSetFuncPtr, [MarshalAs(UnmanagedType.LPWStr)] string solutionName);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSScriptFileName")] 
             public extern static bool IUDDInputHelper_GetUDSScriptFileName(System.UInt64 uddInputPtr, MarshalUtil.SetUnicodeStringReturnValue fileXmlSetFuncPtr, [MarshalAs(UnmanagedType.LPWStr)] string solutionName);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSParameters")] 
             public extern static bool IUDDInputHelper_GetUDSParameters(System.UInt64 uddInputPtr, MarshalUtil.SetUnicodeStringReturnValue parametersSetFuncPtr, [MarshalAs(UnmanagedType.LPWStr)] string solutionName);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSProbes")] 
             public extern static bool IUDDInputHelper_GetUDSProbes(System.UInt64 uddInputPtr, MarshalUtil.SetUnicodeStringReturnValue probesSetFuncPtr, [MarshalAs(UnmanagedType.LPWStr)] string solutionName);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSVariableValues")] 
             public extern static bool IUDDInputHelper_GetUDSVariableValues(System.UInt64 uddInputPtr, MarshalUtil.SetUnicodeStringReturnValue varvalSetFuncPtr, [MarshalAs(UnmanagedType.LPWStr)] string solutionName);
         }

         /// <summary>
         /// The same entry points bound with LPStr string arguments and ASCII callback delegates,
         /// used when SupportUnicode is false.
         /// </summary>
         private class AsciiApi
         {
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSSolutions")]
             public extern static bool IUDDInputHelper_GetUDSSolutions(System.UInt64 uddInputPtr, MarshalUtil.SetAsciiStringReturnValue dataXmlSetFuncPtr);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSContextNames")]
             public extern static bool IUDDInputHelper_GetUDSContextNames(System.UInt64 uddInputPtr, MarshalUtil.SetAsciiStringReturnValue dataXmlSetFuncPtr, [MarshalAs(UnmanagedType.LPStr)] string solutionName);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSScriptFileName")] 
             public extern static bool IUDDInputHelper_GetUDSScriptFileName(System.UInt64 uddInputPtr, MarshalUtil.SetAsciiStringReturnValue fileXmlSetFuncPtr, [MarshalAs(UnmanagedType.LPStr)] string solutionName);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSParameters")] 
             public extern static bool IUDDInputHelper_GetUDSParameters(System.UInt64 uddInputPtr, MarshalUtil.SetAsciiStringReturnValue parametersSetFuncPtr, [MarshalAs(UnmanagedType.LPStr)] string solutionName);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSProbes")] 
             public extern static bool IUDDInputHelper_GetUDSProbes(System.UInt64 uddInputPtr, MarshalUtil.SetAsciiStringReturnValue probesSetFuncPtr, [MarshalAs(UnmanagedType.LPStr)] string solutionName);
             [DllImport("DocGeneratorPlugin", EntryPoint="IUDDInputHelper_GetUDSVariableValues")] 
             public extern static bool IUDDInputHelper_GetUDSVariableValues(System.UInt64 uddInputPtr, MarshalUtil.SetAsciiStringReturnValue varvalSetFuncPtr, [MarshalAs(UnmanagedType.LPStr)] string solutionName);
         }
     }

 }
