/*
 * Exposes a solution-type UDD input to managed code by forwarding every query to native entry
 * points in the DocGeneratorPlugin library and converting the replies. Each public method follows
 * the same sequence. It creates one ReturnValueCapturer per expected output and picks the Unicode
 * or ASCII binding from MarshalUtil.SupportUnicode. It calls the native function with the
 * capturers' setter methods as callbacks, together with the inherited m_inputObjPtr handle and
 * Name(). It logs an error if a capturer is still null, then hands the capturers to a conversion
 * helper. Numeric queries receive double vectors, while text, name and variable queries receive
 * XML strings that are parsed into dictionaries or lists.
 */
using System.Collections.Generic;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Util;
using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;
using System;


namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{
    /// <summary>
    /// Represents a solution input UDD
    /// </summary>
	public class UDDInputSolution : UDDInputData, IUDDInputSolution
	{
        
        /// <summary>
        /// Forwards name and objPtr unchanged to UDDInputData. Every query below passes the
        /// inherited m_inputObjPtr as the first argument of its native call.
        /// </summary>
        public UDDInputSolution(string name, ulong objPtr) : base(name, objPtr)
        {
            // Runs after base(name, objPtr) has finished, so this value replaces whatever the base
            // constructor left in the inherited m_Type field.
            m_Type = "Solution";
        }

        /// <summary>
        /// Returns the samples of one quantity for this input with no variation filter. The native
        /// side reports results only through the two callbacks: x values through xCapturer and y
        /// values through yCapturer. The base helper GetDoubleData then combines the two captured
        /// vectors into the returned dictionary.
        /// </summary>
        public IDictionary<double, double> DoubleData(string quantity)
        {
            // Each callback is a method bound to its own capturer, so x and y arrive in separate
            // objects. They are read back afterwards through DoubleVectorReturnValue.
            ReturnValueCapturer xCapturer = new ReturnValueCapturer();
            ReturnValueCapturer yCapturer = new ReturnValueCapturer();

            // The branch only changes how the strings are marshaled. UnicodeApi sends inputName
            // and quantity as UTF-16 (LPWStr), and AsciiApi sends them as ANSI strings (LPStr).
            // Both reach the same native entry point name. For example, with SupportUnicode false,
            // a quantity name holding characters outside the ANSI code page is converted before it
            // reaches the native side and may no longer match.
            if (MarshalUtil.SupportUnicode)
            {
                // The method groups are converted to SetDoubleVectorReturnValue delegates for the
                // duration of this call only, so the native side has to invoke them before it
                // returns. The bool result of the call is not read.
                UnicodeApi.IUDDInput_GetDoubleDataByName(m_inputObjPtr, xCapturer.SetDoubleVector, yCapturer.SetDoubleVector, Name(), quantity);
            }
            else
            {
                AsciiApi.IUDDInput_GetDoubleDataByName(m_inputObjPtr, xCapturer.SetDoubleVector, yCapturer.SetDoubleVector, Name(), quantity);
            }
            // Success is judged only by whether both callbacks delivered a vector. On null the
            // error is logged and execution continues, so GetDoubleData still receives both
            // capturers.
            if (xCapturer.DoubleVectorReturnValue == null || yCapturer.DoubleVectorReturnValue == null)
                NGDesktop.LogError("Got null for double X, Y data \n");

            return GetDoubleData(xCapturer, yCapturer);
        }
        /// <summary>
        /// Works like the single-argument overload but restricts the data to one combination of
        /// variable values, given as name-to-value pairs. This overload goes to the native
        /// ...AndVar entry point instead.
        /// </summary>
        public IDictionary<double, double> DoubleData(string quantity, IDictionary<string, string> variation)
        {
            ReturnValueCapturer xCapturer = new ReturnValueCapturer();
            ReturnValueCapturer yCapturer = new ReturnValueCapturer();
            
            // Convert variation dictionary to a  string to be passed as as a CBlockTool parameter
            string xmlString = UDDXmlUtil.StringStringDictionaryToCBlockString(variation);

            if (MarshalUtil.SupportUnicode)
            {
                // The serialized variation travels as the last argument and is marshaled with the
                // same string kind as inputName and quantity.
                UnicodeApi.IUDDInput_GetDoubleDataByNameAndVar(m_inputObjPtr, xCapturer.SetDoubleVector, yCapturer.SetDoubleVector, Name(), quantity, xmlString);
            }
            else
            {
                AsciiApi.IUDDInput_GetDoubleDataByNameAndVar(m_inputObjPtr, xCapturer.SetDoubleVector, yCapturer.SetDoubleVector, Name(), quantity, xmlString);
            }
            // The log text is the same as in the unfiltered overload, so a logged null does not
            // show whether a variation was given.
            if (xCapturer.DoubleVectorReturnValue == null || yCapturer.DoubleVectorReturnValue == null)
                NGDesktop.LogError("Got null for double X, Y data \n");

            return GetDoubleData(xCapturer, yCapturer);
        }

        /// <summary>
        /// Returns complex-valued samples of one quantity. The native side delivers three vectors:
        /// the x values and the real and imaginary parts of y. The base helper GetComplexData
        /// combines them into a dictionary whose values are double arrays.
        /// </summary>
        public IDictionary<double, double[]> ComplexData(string quantity)
        {
            // Uses one capturer per callback, in the order x, real, imaginary. The native
            // signature takes the setters in that same order, so swapping two arguments would
            // silently swap the parts in the result.
            ReturnValueCapturer xCapturer = new ReturnValueCapturer();
            ReturnValueCapturer yRealCapturer = new ReturnValueCapturer();
            ReturnValueCapturer yImagCapturer = new ReturnValueCapturer();
            // Both bindings take three SetDoubleVectorReturnValue callbacks. Only the marshaling
            // of inputName and quantity differs between the branches.
            if (MarshalUtil.SupportUnicode)
            {
                UnicodeApi.IUDDInput_GetComplexDataByName(m_inputObjPtr, xCapturer.SetDoubleVector, yRealCapturer.SetDoubleVector, yImagCapturer.SetDoubleVector, Name(), quantity);
            }
            else
            {
                AsciiApi.IUDDInput_GetComplexDataByName(m_inputObjPtr, xCapturer.SetDoubleVector, yRealCapturer.SetDoubleVector, yImagCapturer.SetDoubleVector, Name(), quantity);
            }
            // All three vectors are checked, and a single missing one triggers the log entry.
            // GetComplexData still runs with whatever was captured.
            if (xCapturer.DoubleVectorReturnValue == null || yRealCapturer.DoubleVectorReturnValue == null || yImagCapturer.DoubleVectorReturnValue == null)
                NGDesktop.LogError("Got null for complex X, Y data \n");

            return GetComplexData(xCapturer, yRealCapturer, yImagCapturer);
        }

        /// <summary>
        /// Variation-filtered form of ComplexData. The dictionary is serialized exactly as in the
        /// DoubleData overload and sent to the ...AndVar entry point after quantity.
        /// </summary>
        public IDictionary<double, double[]> ComplexData(string quantity, IDictionary<string, string> variation)
        {
            ReturnValueCapturer xCapturer = new ReturnValueCapturer();
            ReturnValueCapturer yRealCapturer = new ReturnValueCapturer();
            ReturnValueCapturer yImagCapturer = new ReturnValueCapturer();

            // Convert variation dictionary to a  string to be passed as as a CBlockTool parameter
            string xmlString = UDDXmlUtil.StringStringDictionaryToCBlockString(variation);

            if (MarshalUtil.SupportUnicode)
            {
                // Callback order here matches the unfiltered call: x, real part, imaginary part,
                // then the three strings.
                UnicodeApi.IUDDInput_GetComplexDataByNameAndVar(m_inputObjPtr, xCapturer.SetDoubleVector, yRealCapturer.SetDoubleVector, yImagCapturer.SetDoubleVector, Name(), quantity, xmlString);
            }
            else
            {
                AsciiApi.IUDDInput_GetComplexDataByNameAndVar(m_inputObjPtr, xCapturer.SetDoubleVector, yRealCapturer.SetDoubleVector, yImagCapturer.SetDoubleVector, Name(), quantity, xmlString);
            }
            if (xCapturer.DoubleVectorReturnValue == null || yRealCapturer.DoubleVectorReturnValue == null || yImagCapturer.DoubleVectorReturnValue == null)
                NGDesktop.LogError("Got null for complex X, Y data \n");

            return GetComplexData(xCapturer, yRealCapturer, yImagCapturer);
        }

        /// <summary>
        /// Returns text results for one quantity. Instead of vectors, the native side answers with
        /// two strings through string callbacks: one captured as the data XML and one as the
        /// variable-value XML. GetTextData from the base merges them into a string-to-string
        /// dictionary.
        /// </summary>
        public IDictionary<string, string> TextData(string quantity)
        {
            ReturnValueCapturer dataXmlCapturer = new ReturnValueCapturer();
            ReturnValueCapturer varValXmlCapturer = new ReturnValueCapturer();

            // Unlike the vector queries, the string callbacks come in two delegate types. Each
            // branch therefore first assigns SetString to a local of the type its binding expects.
            // The same method group converts to SetUnicodeStringReturnValue here and to
            // SetAsciiStringReturnValue below.
            if (MarshalUtil.SupportUnicode)
            {
                MarshalUtil.SetUnicodeStringReturnValue dataXmlSetFuncPtrAPI = dataXmlCapturer.SetString;
                MarshalUtil.SetUnicodeStringReturnValue varValXmlSetFuncPtrAPI = varValXmlCapturer.SetString;
                // The first callback receives the data XML and the second the variable-value XML.
                // Reversing them would hand GetTextData its inputs swapped.
                UnicodeApi.IUDDInput_GetTextDataByName(m_inputObjPtr, dataXmlSetFuncPtrAPI, varValXmlSetFuncPtrAPI, Name(), quantity);
            }
            else
            {
                MarshalUtil.SetAsciiStringReturnValue dataXmlSetFuncPtrAPI = dataXmlCapturer.SetString;
                MarshalUtil.SetAsciiStringReturnValue varValXmlSetFuncPtrAPI = varValXmlCapturer.SetString;
                AsciiApi.IUDDInput_GetTextDataByName(m_inputObjPtr, dataXmlSetFuncPtrAPI, varValXmlSetFuncPtrAPI, Name(), quantity);
            }
            // Both strings are needed for a complete result. A missing one is only logged, and
            // GetTextData still receives both capturers.
            if (dataXmlCapturer.StringReturnValue == null || varValXmlCapturer.StringReturnValue == null)
                NGDesktop.LogError("Got null for double X, Y data \n");

            return GetTextData(dataXmlCapturer, varValXmlCapturer);
        }

        /// <summary>
        /// Variation-filtered form of TextData. The dictionary is serialized as in the other
        /// overloads and sent as the third string argument of the ...AndVar entry point.
        /// </summary>
        public IDictionary<string, string> TextData(string quantity, IDictionary<string, string> variation)
        {
            ReturnValueCapturer dataXmlCapturer = new ReturnValueCapturer();
            ReturnValueCapturer varValXmlCapturer = new ReturnValueCapturer();

            // Convert variation dictionary to a  string to be passed as as a CBlockTool parameter
            string xmlString = UDDXmlUtil.StringStringDictionaryToCBlockString(variation);

            if (MarshalUtil.SupportUnicode)
            {
                // Typed locals are used here for the same reason as in the unfiltered TextData:
                // the Unicode binding takes SetUnicodeStringReturnValue callbacks.
                MarshalUtil.SetUnicodeStringReturnValue dataXmlSetFuncPtrAPI = dataXmlCapturer.SetString;
                MarshalUtil.SetUnicodeStringReturnValue varValXmlSetFuncPtrAPI = varValXmlCapturer.SetString;
                UnicodeApi.IUDDInput_GetTextDataByNameAndVar(m_inputObjPtr, dataXmlSetFuncPtrAPI, varValXmlSetFuncPtrAPI,
                                                             Name(), quantity, xmlString);
            }
            else
            {
                MarshalUtil.SetAsciiStringReturnValue dataXmlSetFuncPtrAPI = dataXmlCapturer.SetString;
                MarshalUtil.SetAsciiStringReturnValue varValXmlSetFuncPtrAPI = varValXmlCapturer.SetString;
                AsciiApi.IUDDInput_GetTextDataByNameAndVar(m_inputObjPtr, dataXmlSetFuncPtrAPI, varValXmlSetFuncPtrAPI,
                                                           Name(), quantity, xmlString);
            }
            // Logs under the same message as the unfiltered overload, and processing continues
            // with whatever strings were captured.
            if (dataXmlCapturer.StringReturnValue == null || varValXmlCapturer.StringReturnValue == null)
                NGDesktop.LogError("Got null for double X, Y data \n");

            return GetTextData(dataXmlCapturer, varValXmlCapturer);
        }

        /// <summary>
        /// Lists the category names available on this input. The native side returns a single XML
        /// string through one callback, and MarshalUtil.XMLStringToList turns it into the list. No
        /// quantity or variation is involved, so only the handle and Name() are sent.
        /// </summary>
        public IList<string> CategoryNames()
        {
            ReturnValueCapturer dataCapturer = new ReturnValueCapturer();

            if (MarshalUtil.SupportUnicode)
            {
                // Only one string is expected, so a single typed delegate local is enough for
                // either binding.
                MarshalUtil.SetUnicodeStringReturnValue dataXmlSetFuncPtrAPI = dataCapturer.SetString;
                UnicodeApi.IUDDInput_GetCategoryNames(m_inputObjPtr, dataXmlSetFuncPtrAPI, Name());



            }
            else
            {
                MarshalUtil.SetAsciiStringReturnValue dataXmlSetFuncPtrAPI = dataCapturer.SetString;
                AsciiApi.IUDDInput_GetCategoryNames(m_inputObjPtr, dataXmlSetFuncPtrAPI, Name());
            }
            // A null reply is logged under the GetDataNames label and is still passed to
            // XMLStringToList.
            if (dataCapturer.StringReturnValue == null)
                NGDesktop.LogError("Got null for GetDataNames \n");

            return MarshalUtil.XMLStringToList(dataCapturer.StringReturnValue);
        }

        /// <summary>
        /// Lists the quantity names within one category. The category string is marshaled the same
        /// way as inputName, and the reply is parsed exactly as in CategoryNames.
        /// </summary>
        public IList<string> QuantityNames(string category)
        {
            ReturnValueCapturer dataCapturer = new ReturnValueCapturer();

            if (MarshalUtil.SupportUnicode)
            {
                MarshalUtil.SetUnicodeStringReturnValue dataXmlSetFuncPtrAPI = dataCapturer.SetString;
                // The category follows the input name, matching the parameter order of
                // IUDDInput_GetQuantityNames in both bindings.
                UnicodeApi.IUDDInput_GetQuantityNames(m_inputObjPtr, dataXmlSetFuncPtrAPI, Name(), category);
            }
            else
            {
                MarshalUtil.SetAsciiStringReturnValue dataXmlSetFuncPtrAPI = dataCapturer.SetString;
                AsciiApi.IUDDInput_GetQuantityNames(m_inputObjPtr, dataXmlSetFuncPtrAPI, Name(), category);
            }
            // As in CategoryNames, the null check only logs and the captured value is still
            // parsed.
            if (dataCapturer.StringReturnValue == null)
                NGDesktop.LogError("Got null for GetDataNames \n");

            return MarshalUtil.XMLStringToList(dataCapturer.StringReturnValue);
        }

        /// <summary>
        /// Returns the variable-value combinations of this input as a list of name-to-value
        /// dictionaries. The native reply is one XML string, parsed by
        /// UDDXmlUtil.XMLStringToListofStringStringDictionary. Each dictionary is type-compatible
        /// with the variation parameter of the DoubleData, ComplexData and TextData overloads.
        /// </summary>
        public IList<Dictionary<string, string>> VariableValues()
        {
            ReturnValueCapturer varXmlCapturer = new ReturnValueCapturer();

            if (MarshalUtil.SupportUnicode)
            {
                MarshalUtil.SetUnicodeStringReturnValue varValXmlSetFuncPtrAPI = varXmlCapturer.SetString;
                // Sends only the handle and the input name. The whole result arrives through the
                // single string callback.
                UnicodeApi.IUDDInput_GetVariableValues(m_inputObjPtr, varValXmlSetFuncPtrAPI, Name());
            }
            else
            {
                MarshalUtil.SetAsciiStringReturnValue varValXmlSetFuncPtrAPI = varXmlCapturer.SetString;
                AsciiApi.IUDDInput_GetVariableValues(m_inputObjPtr, varValXmlSetFuncPtrAPI, Name());
            }
            // A null reply is logged but still handed to the XML parser below.
            if (varXmlCapturer.StringReturnValue == null)
                NGDesktop.LogError("Got null for GetDataNames \n");

            return UDDXmlUtil.XMLStringToListofStringStringDictionary(varXmlCapturer.StringReturnValue);
        }   

        /// <summary>
        /// P/Invoke bindings used when MarshalUtil.SupportUnicode is true. Every string parameter
        /// is marshaled as a null-terminated UTF-16 string (LPWStr). The text, name and variable
        /// queries take SetUnicodeStringReturnValue callbacks. All entry points are resolved from
        /// the native DocGeneratorPlugin library on first use, and a missing library or entry point
        /// surfaces as an exception at that call.
        /// </summary>
        private class UnicodeApi
        {
            /// <summary>
            /// Takes the native handle as an unsigned 64-bit value and two vector callbacks for x
            /// and y. The bool return is declared, but the callers in this class ignore it.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetDoubleDataByName")]
            public static extern bool IUDDInput_GetDoubleDataByName(ulong uddInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                                                                    ReturnValueCapturer.SetDoubleVectorReturnValue yDataSetFuncPtr,
                                                                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                  LPWStr)] string inputName,
                                                                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                  LPWStr)] string quantity);

            /// <summary>
            /// Adds the serialized variation as a third wide string after inputName and quantity.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetDoubleDataByNameAndVar")]
            public static extern bool IUDDInput_GetDoubleDataByNameAndVar(ulong uddInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                                                                          ReturnValueCapturer.SetDoubleVectorReturnValue yDataSetFuncPtr,
                                                                          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                        LPWStr)] string inputName,
                                                                          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                        LPWStr)] string quantity,
                                                                          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                        LPWStr)] string variation);

            /// <summary>
            /// Three vector callbacks, x then the real and imaginary parts of y, come before the
            /// two strings.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetComplexDataByName")]
            public static extern bool IUDDInput_GetComplexDataByName(ulong uddInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                                                                     ReturnValueCapturer.SetDoubleVectorReturnValue yDataRealSetFuncPtr,
                                                                     ReturnValueCapturer.SetDoubleVectorReturnValue yDataImagSetFuncPtr,
                                                                     [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                   LPWStr)] string inputName,
                                                                     [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                   LPWStr)] string quantity);

            /// <summary>
            /// Uses the same callback order as IUDDInput_GetComplexDataByName, followed by the
            /// variation string.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetComplexDataByNameAndVar")]
            public static extern bool IUDDInput_GetComplexDataByNameAndVar(ulong uddInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                                                                           ReturnValueCapturer.SetDoubleVectorReturnValue yDataRealSetFuncPtr,
                                                                           ReturnValueCapturer.SetDoubleVectorReturnValue yDataImagSetFuncPtr,
                                                                           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                         LPWStr)] string inputName,
                                                                           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                         LPWStr)] string quantity,
                                                                           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                         LPWStr)] string variation);

            /// <summary>
            /// The callback parameters are named x and y here, but the managed callers bind the
            /// first to the data XML capturer and the second to the variable-value XML capturer.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetTextDataByName")]
            public static extern bool IUDDInput_GetTextDataByName(ulong uddInputPtr,
                                                                  MarshalUtil.SetUnicodeStringReturnValue xDataXmlSetFuncPtr,
                                                                  MarshalUtil.SetUnicodeStringReturnValue yDataXmlSetFuncPtr,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                LPWStr)] string inputName,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                LPWStr)] string quantity);

            /// <summary>
            /// Uses the same two string callbacks as IUDDInput_GetTextDataByName, plus the
            /// variation as a third wide string.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetTextDataByNameAndVar")]
            public static extern bool IUDDInput_GetTextDataByNameAndVar(ulong uddInputPtr,
                                                                        MarshalUtil.SetUnicodeStringReturnValue xDataXmlSetFuncPtr,
                                                                        MarshalUtil.SetUnicodeStringReturnValue yDataXmlSetFuncPtr,
                                                                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                      LPWStr)] string inputName,
                                                                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                      LPWStr)] string quantity,
                                                                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                      LPWStr)] string variation);

            /// <summary>
            /// Takes one string callback and only the input name. The reply is the XML that
            /// CategoryNames parses into a list.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetCategoryNames")]
            public static extern bool IUDDInput_GetCategoryNames(ulong uddInputPtr,
                                                                 MarshalUtil.SetUnicodeStringReturnValue dataXmlSetFuncPtr,
                                                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                               LPWStr)] string inputName);

            /// <summary>
            /// Same as IUDDInput_GetCategoryNames, with the category added as an extra wide string.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetQuantityNames")]
            public static extern bool IUDDInput_GetQuantityNames(ulong uddInputPtr,
                                                                 MarshalUtil.SetUnicodeStringReturnValue dataXmlSetFuncPtr,
                                                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                               LPWStr)] string inputName,
                                                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                               LPWStr)] string category);
            /// <summary>
            /// Takes one string callback that receives the variable-value XML parsed by
            /// VariableValues.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetVariableValues")]
            public static extern bool IUDDInput_GetVariableValues(ulong uddInputPtr,
                                                                 MarshalUtil.SetUnicodeStringReturnValue varvalXmlSetFuncPtr,
                                                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                               LPWStr)] string inputName);
        }

        /// <summary>
        /// Mirror of UnicodeApi, used when SupportUnicode is false. It uses the same library, entry
        /// point names and parameter order, but strings are marshaled as LPStr and string callbacks
        /// are typed SetAsciiStringReturnValue. Both classes bind the same native entry points, so
        /// a change to a native signature has to be applied to both classes in step.
        /// </summary>
        private class AsciiApi
        {
            /// <summary>
            /// Vector callbacks are the same delegate type as in UnicodeApi. Only inputName and
            /// quantity differ, being marshaled as ANSI strings.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetDoubleDataByName")]
            public static extern bool IUDDInput_GetDoubleDataByName(ulong uddInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                                                                    ReturnValueCapturer.SetDoubleVectorReturnValue yDataSetFuncPtr,
                                                                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                  LPStr)] string inputName,
                                                                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                  LPStr)] string quantity);

            /// <summary>
            /// The variation string is also sent as ANSI, so any non-ANSI text inside the
            /// serialized dictionary is converted like the other strings.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetDoubleDataByNameAndVar")]
            public static extern bool IUDDInput_GetDoubleDataByNameAndVar(ulong uddInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                                                                          ReturnValueCapturer.SetDoubleVectorReturnValue yDataSetFuncPtr,
                                                                          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                        LPStr)] string inputName,
                                                                          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                        LPStr)] string quantity,
                                                                          [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                        LPStr)] string variation);

            /// <summary>
            /// Keeps the x, real, imaginary callback order of the Unicode binding.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetComplexDataByName")]
            public static extern bool IUDDInput_GetComplexDataByName(ulong uddInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                                                                     ReturnValueCapturer.SetDoubleVectorReturnValue yDataRealSetFuncPtr,
                                                                     ReturnValueCapturer.SetDoubleVectorReturnValue yDataImagSetFuncPtr,
                                                                     [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                   LPStr)] string inputName,
                                                                     [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                   LPStr)] string quantity);

            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetComplexDataByNameAndVar")]
            public static extern bool IUDDInput_GetComplexDataByNameAndVar(ulong uddInputPtr, ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                                                                           ReturnValueCapturer.SetDoubleVectorReturnValue yDataRealSetFuncPtr,
                                                                           ReturnValueCapturer.SetDoubleVectorReturnValue yDataImagSetFuncPtr,
                                                                           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                         LPStr)] string inputName,
                                                                           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                         LPStr)] string quantity,
                                                                           [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                         LPStr)] string variation);

            /// <summary>
            /// Uses the ASCII callback delegate type. TextData assigns SetString to locals of this
            /// type before calling.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetTextDataByName")]
            public static extern bool IUDDInput_GetTextDataByName(ulong uddInputPtr,
                                                                  MarshalUtil.SetAsciiStringReturnValue xDataXmlSetFuncPtr,
                                                                  MarshalUtil.SetAsciiStringReturnValue yDataXmlSetFuncPtr,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                LPStr)] string inputName,
                                                                  [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                LPStr)] string quantity);

            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetTextDataByNameAndVar")]
            public static extern bool IUDDInput_GetTextDataByNameAndVar(ulong uddInputPtr,
                                                                        MarshalUtil.SetAsciiStringReturnValue xDataXmlSetFuncPtr,
                                                                        MarshalUtil.SetAsciiStringReturnValue yDataXmlSetFuncPtr,
                                                                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                      LPStr)] string inputName,
                                                                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                      LPStr)] string quantity,
                                                                        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                                      LPStr)] string variation);

            /// <summary>
            /// Used by CategoryNames when SupportUnicode is false, with an ANSI input name and an
            /// ASCII string callback.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetCategoryNames")]
            public static extern bool IUDDInput_GetCategoryNames(ulong uddInputPtr,
                                                                 MarshalUtil.SetAsciiStringReturnValue dataXmlSetFuncPtr,
                                                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                               LPStr)] string inputName);

            /// <summary>
            /// Same as the ASCII IUDDInput_GetCategoryNames, with the category marshaled as an
            /// extra ANSI string.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetQuantityNames")]
            public static extern bool IUDDInput_GetQuantityNames(ulong uddInputPtr,
                                                                 MarshalUtil.SetAsciiStringReturnValue dataXmlSetFuncPtr,
                                                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                               LPStr)] string inputName,
                                                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                               LPStr)] string category);
            /// <summary>
            /// Used by VariableValues when SupportUnicode is false, taking one ASCII string
            /// callback for the variable-value XML.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("DocGeneratorPlugin", EntryPoint = "IUDDInput_GetVariableValues")]
            public static extern bool IUDDInput_GetVariableValues(ulong uddInputPtr,
                                                                 MarshalUtil.SetAsciiStringReturnValue varvalXmlSetFuncPtr,
                                                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.
                                                                                                               LPStr)] string inputName);
        }
    }
}
