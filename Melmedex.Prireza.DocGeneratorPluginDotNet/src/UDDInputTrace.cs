/*
 * Wraps a native trace input, identified by the UInt64 handle m_inputObjPtr, and reads its data
 * through P/Invoke calls into the DocGeneratorPlugin library. Each getter creates
 * ReturnValueCapturer objects and passes their setter methods as callbacks to a native function,
 * which pushes vectors or strings into them. The getters then hand the captured values to
 * inherited helpers (GetDoubleData, GetComplexData, GetTextData) or to UDDXmlUtil to build the
 * result. MarshalUtil.SupportUnicode chooses between two parallel sets of declarations that differ
 * only in how strings are marshalled. A missing result is logged through NGDesktop.LogError, but
 * the method still continues with the null value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Util;
using Melmedex.Prireza.PluginCoreDotNet;
using Melmedex.Prireza.PluginCoreDotNet.Util;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.Util;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator
{
    /// <summary>
    /// A trace-typed input; the name, the native handle and the conversion helpers used by every
    /// getter come from UDDInputData.
    /// </summary>
    public class UDDInputTrace : UDDInputData, IUDDInputTrace
    {
        /// <summary>
        /// The handle is passed to the base unchanged and is used by every native call below, so it
        /// must stay valid for as long as this object is queried.
        /// </summary>
        public UDDInputTrace(string name, UInt64 objPtr)
            : base(name, objPtr)
        {
            // Same text as Constants.kTraceTypeStr.
            m_Type = "Trace";
        }

        /// <summary>
        /// Runs without a variation: one capturer collects the x vector and another the y vector,
        /// and GetDoubleData turns the pair into a double-to-double map.
        /// </summary>
        public IDictionary<double, double> DoubleData()
        {
            // Each capturer is filled only if the native side invokes its SetDoubleVector callback
            // during the call; otherwise DoubleVectorReturnValue stays as it is.
            ReturnValueCapturer xDataReturnValue = new ReturnValueCapturer();
            ReturnValueCapturer yDataReturnValue = new ReturnValueCapturer();
            // The Unicode branch passes Name() as a UTF-16 string and the other branch passes it
            // as an ANSI string; the native function name and callbacks are the same in both.
            if (CoreDotNet.Util.MarshalUtil.SupportUnicode)
                UnicodeApi.IUDDInput_GetDoubleData(m_inputObjPtr,
                    xDataReturnValue.SetDoubleVector, yDataReturnValue.SetDoubleVector,
                    Name());
            else
                AsciiApi.IUDDInput_GetDoubleData(m_inputObjPtr,
                    xDataReturnValue.SetDoubleVector, yDataReturnValue.SetDoubleVector,
                    Name());
            // The bool returned by the native call is not read, so the only sign of failure is a
            // vector left unset. Logging does not stop the method, and GetDoubleData still
            // receives the capturers.
            if (xDataReturnValue.DoubleVectorReturnValue == null ||
                yDataReturnValue.DoubleVectorReturnValue == null)
            {
                NGDesktop.LogError("Got null for double X, Y data \n");
            }
            return GetDoubleData(xDataReturnValue,yDataReturnValue);
        }
        
        /// <summary>
        /// Same flow as DoubleData(), except that the variation map is flattened into a single
        /// string and sent to the ByVariation native entry point as an extra argument.
        /// </summary>
        public IDictionary<double, double> DoubleData(IDictionary<string,string> variation)
        {
            ReturnValueCapturer xDataReturnValue = new ReturnValueCapturer();
            ReturnValueCapturer yDataReturnValue = new ReturnValueCapturer();
            // UDDXmlUtil defines the flattened format; the native side receives only this string,
            // not the dictionary.
            string variationStr = UDDXmlUtil.StringStringDictionaryToCBlockString(variation);
            if (CoreDotNet.Util.MarshalUtil.SupportUnicode)
                UnicodeApi.IUDDInput_GetDoubleDataByVariation(m_inputObjPtr,
                    xDataReturnValue.SetDoubleVector, yDataReturnValue.SetDoubleVector,
                    Name(), variationStr);
            else
                AsciiApi.IUDDInput_GetDoubleDataByVariation(m_inputObjPtr,
                    xDataReturnValue.SetDoubleVector, yDataReturnValue.SetDoubleVector,
                    Name(), variationStr);
            if (xDataReturnValue.DoubleVectorReturnValue == null ||
                yDataReturnValue.DoubleVectorReturnValue == null)
            {
                NGDesktop.LogError("Got null for double X, Y data \n");
            }
            return GetDoubleData(xDataReturnValue, yDataReturnValue);
        }

        /// <summary>
        /// Uses three callbacks: x values, real parts and imaginary parts. GetComplexData combines
        /// them into a map whose values are double arrays.
        /// </summary>
        public IDictionary<double, double[]> ComplexData()
        {
            ReturnValueCapturer xDataReturnValue = new ReturnValueCapturer();
            ReturnValueCapturer yRealDataReturnValue = new ReturnValueCapturer();
            ReturnValueCapturer yImagDataReturnValue = new ReturnValueCapturer();
            // The argument order x, real, imaginary must match the parameter order of the native
            // function, because all three callbacks have the same delegate type and cannot be told
            // apart by type.
            if (CoreDotNet.Util.MarshalUtil.SupportUnicode)
                UnicodeApi.IUDDInput_GetComplexData(m_inputObjPtr,
                    xDataReturnValue.SetDoubleVector, yRealDataReturnValue.SetDoubleVector,
                    yImagDataReturnValue.SetDoubleVector, Name());
            else
                AsciiApi.IUDDInput_GetComplexData(m_inputObjPtr,
                    xDataReturnValue.SetDoubleVector, yRealDataReturnValue.SetDoubleVector,
                    yImagDataReturnValue.SetDoubleVector, Name());
            // Logs if any of the three vectors is missing, then continues.
            if (xDataReturnValue.DoubleVectorReturnValue == null ||
                yRealDataReturnValue.DoubleVectorReturnValue == null ||
                yImagDataReturnValue.DoubleVectorReturnValue == null)
            {
                NGDesktop.LogError("Got null for complex X, Y data \n");
            }
            return GetComplexData(xDataReturnValue,yRealDataReturnValue,yImagDataReturnValue);
        }

        /// <summary>
        /// Variation-filtered form of ComplexData(); the variation is flattened exactly as in
        /// DoubleData(variation).
        /// </summary>
        public IDictionary<double, double[]> ComplexData(IDictionary<string, string> variation)
        {
            ReturnValueCapturer xDataReturnValue = new ReturnValueCapturer();
            ReturnValueCapturer yRealDataReturnValue = new ReturnValueCapturer();
            ReturnValueCapturer yImagDataReturnValue = new ReturnValueCapturer();
            string variationStr = UDDXmlUtil.StringStringDictionaryToCBlockString(variation);
            if (CoreDotNet.Util.MarshalUtil.SupportUnicode)
                UnicodeApi.IUDDInput_GetComplexDataByVariation(m_inputObjPtr,
                    xDataReturnValue.SetDoubleVector, yRealDataReturnValue.SetDoubleVector,
                    yImagDataReturnValue.SetDoubleVector, Name(), variationStr);
            else
                AsciiApi.IUDDInput_GetComplexDataByVariation(m_inputObjPtr,
                    xDataReturnValue.SetDoubleVector, yRealDataReturnValue.SetDoubleVector,
                    yImagDataReturnValue.SetDoubleVector, Name(), variationStr);
            if (xDataReturnValue.DoubleVectorReturnValue == null ||
                yRealDataReturnValue.DoubleVectorReturnValue == null ||
                yImagDataReturnValue.DoubleVectorReturnValue == null)
            {
                NGDesktop.LogError("Got null for complex X, Y data \n");
            }
            return GetComplexData(xDataReturnValue, yRealDataReturnValue, yImagDataReturnValue);
        }

        /// <summary>
        /// Captures the x and y data as strings through SetString callbacks instead of vectors, and
        /// GetTextData converts the two strings into a string-to-string map.
        /// </summary>
        public IDictionary<string, string> TextData()
        {
            ReturnValueCapturer xDataReturnValue = new ReturnValueCapturer();
            ReturnValueCapturer yDataReturnValue = new ReturnValueCapturer();
            if (CoreDotNet.Util.MarshalUtil.SupportUnicode)
            {
                // The local variables have explicit types so that the SetString method group
                // converts to the Unicode string delegate that UnicodeApi expects. The ASCII
                // branch does the same with the ASCII delegate type.
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue xDataSetter = xDataReturnValue.SetString;
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue yDataSetter = yDataReturnValue.SetString;
                UnicodeApi.IUDDInput_GetTextData(m_inputObjPtr,
                    xDataSetter, yDataSetter,
                    Name());
            }
            else
            {
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue xDataSetter = xDataReturnValue.SetString;
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue yDataSetter = yDataReturnValue.SetString;
                AsciiApi.IUDDInput_GetTextData(m_inputObjPtr,
                    xDataSetter, yDataSetter,
                    Name());
            }
            // Checks StringReturnValue rather than DoubleVectorReturnValue because only the string
            // setters were handed to the native side.
            if (xDataReturnValue.StringReturnValue == null ||
                yDataReturnValue.StringReturnValue == null)
            {
                NGDesktop.LogError("Got null for text X, Y data \n");
            }
            return GetTextData(xDataReturnValue,yDataReturnValue);
        }

        /// <summary>
        /// Variation-filtered form of TextData(); the flow and the null handling are the same.
        /// </summary>
        public IDictionary<string, string> TextData(IDictionary<string, string> variation)
        {
            ReturnValueCapturer xDataReturnValue = new ReturnValueCapturer();
            ReturnValueCapturer yDataReturnValue = new ReturnValueCapturer();
            string variationStr = UDDXmlUtil.StringStringDictionaryToCBlockString(variation);
            if (CoreDotNet.Util.MarshalUtil.SupportUnicode)
            {
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue xDataSetter = xDataReturnValue.SetString;
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue yDataSetter = yDataReturnValue.SetString;
                // The variation string is passed with the same marshalling as the name, UTF-16
                // here and ANSI in the else branch.
                UnicodeApi.IUDDInput_GetTextDataByVariation(m_inputObjPtr,
                    xDataSetter, yDataSetter,
                    Name(), variationStr);
            }
            else
            {
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue xDataSetter = xDataReturnValue.SetString;
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue yDataSetter = yDataReturnValue.SetString;
                AsciiApi.IUDDInput_GetTextDataByVariation(m_inputObjPtr,
                    xDataSetter, yDataSetter,
                    Name(), variationStr);
            }
            if (xDataReturnValue.StringReturnValue == null ||
                yDataReturnValue.StringReturnValue == null)
            {
                NGDesktop.LogError("Got null for text X, Y data \n");
            }
            return GetTextData(xDataReturnValue, yDataReturnValue);
        }

        /// <summary>
        /// Fetches one string from the native side and parses it with UDDXmlUtil into a list of
        /// string-to-string dictionaries.
        /// </summary>
        public IList<Dictionary<string, string>> VariableValues()
        {
            ReturnValueCapturer xmlReturnValue = new ReturnValueCapturer();
            if (CoreDotNet.Util.MarshalUtil.SupportUnicode)
            {
                // The name differs from the x/y setters, but the conversion works the same way:
                // the explicit delegate type selects the Unicode or ASCII callback signature.
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue setUnicodeStringReturnValue = xmlReturnValue.SetString;
                UnicodeApi.IUDDInput_GetVariableValues(m_inputObjPtr,
                    setUnicodeStringReturnValue, Name());
            }
            else
            {
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue setAsciiStringReturnValue = xmlReturnValue.SetString;
                AsciiApi.IUDDInput_GetVariableValues(m_inputObjPtr,
                    setAsciiStringReturnValue, Name());
            }

            // The logged text reads "GetDataNames", so log searches must use that text. The
            // possibly null string is still passed to the XML parser.
            if (xmlReturnValue.StringReturnValue == null)
            {
                NGDesktop.LogError("Got null for GetDataNames \n");
            }
            return UDDXmlUtil.XMLStringToListofStringStringDictionary(xmlReturnValue.StringReturnValue);
        }

        /// <summary>
        /// Returns the captured string unchanged, with no parsing. The result is null if the native
        /// side never called the setter.
        /// </summary>
        public string Image()
        {
            ReturnValueCapturer imageReturnValue = new ReturnValueCapturer();
            if (CoreDotNet.Util.MarshalUtil.SupportUnicode)
            {
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue setUnicodeStringReturnValue = imageReturnValue.SetString;
                UnicodeApi.IUDDInput_GetImage(m_inputObjPtr,
                    setUnicodeStringReturnValue, Name());
            }
            else
            {
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue setAsciiStringReturnValue = imageReturnValue.SetString;
                AsciiApi.IUDDInput_GetImage(m_inputObjPtr,
                    setAsciiStringReturnValue, Name());
            }

            if (imageReturnValue.StringReturnValue == null)
            {
                // The logged text reads "GetName", not the name of this method.
                NGDesktop.LogError("Got null for GetName\n");
            }
            return imageReturnValue.StringReturnValue;
        }

        #region DLL implementation
        /// <summary>
        /// Without an EntryPoint, each method name is the native symbol that is looked up, so
        /// UnicodeApi and AsciiApi bind to the same functions. Here every string is marshalled as a
        /// wide (UTF-16) pointer.
        /// </summary>
        static class UnicodeApi
        {
            /// <summary>
            /// Callback delegates are marshalled as unmanaged function pointers that are kept alive
            /// only for the duration of the call, so the native side must invoke them before it
            /// returns.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetDoubleData(UInt64 uddInputPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr, ReturnValueCapturer.SetDoubleVectorReturnValue yDataSetFuncPtr,
                [MarshalAs(UnmanagedType.LPWStr)] string inputName);

            /// <summary>
            /// The variation is the last argument, after the input name.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetDoubleDataByVariation(UInt64 uddInputPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr, ReturnValueCapturer.SetDoubleVectorReturnValue yDataSetFuncPtr,
                [MarshalAs(UnmanagedType.LPWStr)] string inputName, [MarshalAs(UnmanagedType.LPWStr)] string variation);

            /// <summary>
            /// Three vector callbacks in the order x, real, imaginary, followed by the input name.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetComplexData(UInt64 uddInputPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue yDataRealSetFuncPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue yDataImagSetFuncPtr,
                [MarshalAs(UnmanagedType.LPWStr)] string inputName);

            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetComplexDataByVariation(UInt64 uddInputPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue yDataRealSetFuncPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue yDataImagSetFuncPtr,
                [MarshalAs(UnmanagedType.LPWStr)] string inputName, [MarshalAs(UnmanagedType.LPWStr)] string variation);

            /// <summary>
            /// String callbacks use MarshalUtil's Unicode delegate type, so the native side must
            /// deliver wide strings to them.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetTextData(UInt64 uddInputPtr,
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue xDataXmlSetFuncPtr,
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue yDataXmlSetFuncPtr,
                [MarshalAs(UnmanagedType.LPWStr)] string inputName);

            /// <summary>
            /// Text counterpart of GetDoubleDataByVariation: two string callbacks, then the name,
            /// then the variation.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetTextDataByVariation(UInt64 uddInputPtr,
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue xDataXmlSetFuncPtr,
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue yDataXmlSetFuncPtr,
                [MarshalAs(UnmanagedType.LPWStr)] string inputName, [MarshalAs(UnmanagedType.LPWStr)] string variation);

            /// <summary>
            /// A single string callback receives the text that VariableValues parses as XML.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetVariableValues(UInt64 uddInputPtr,
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue varvalXmlSetFuncPtr,
                [MarshalAs(UnmanagedType.LPWStr)] string inputName);

            /// <summary>
            /// A single string callback receives the text that Image() returns as is.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetImage(UInt64 uddInputPtr,
                CoreDotNet.Util.MarshalUtil.SetUnicodeStringReturnValue imageXmlPtr,
                [MarshalAs(UnmanagedType.LPWStr)] string inputName);
        }
        /// <summary>
        /// Mirrors UnicodeApi with LPStr marshalling, which converts strings to the system ANSI
        /// code page, so characters outside that code page are not passed through intact.
        /// </summary>
        static class AsciiApi
        {
            /// <summary>
            /// Same parameter order as the Unicode declaration; only the marshalling of the name
            /// differs.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetDoubleData(UInt64 uddInputPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr, ReturnValueCapturer.SetDoubleVectorReturnValue yDataSetFuncPtr,
                [MarshalAs(UnmanagedType.LPStr)] string inputName);

            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetDoubleDataByVariation(UInt64 uddInputPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr, ReturnValueCapturer.SetDoubleVectorReturnValue yDataSetFuncPtr,
                [MarshalAs(UnmanagedType.LPStr)] string inputName, [MarshalAs(UnmanagedType.LPStr)] string variation);

            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetComplexData(UInt64 uddInputPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue yDataRealSetFuncPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue yDataImagSetFuncPtr,
                [MarshalAs(UnmanagedType.LPStr)] string inputName);

            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetComplexDataByVariation(UInt64 uddInputPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue xDataSetFuncPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue yDataRealSetFuncPtr,
                ReturnValueCapturer.SetDoubleVectorReturnValue yDataImagSetFuncPtr,
                [MarshalAs(UnmanagedType.LPStr)] string inputName, [MarshalAs(UnmanagedType.LPStr)] string variation);

            /// <summary>
            /// Uses MarshalUtil's ASCII string delegate type for both callbacks, matching the
            /// explicitly typed locals in the ASCII branches of TextData.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetTextData(UInt64 uddInputPtr,
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue xDataXmlSetFuncPtr,
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue yDataXmlSetFuncPtr,
                [MarshalAs(UnmanagedType.LPStr)] string inputName);

            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetTextDataByVariation(UInt64 uddInputPtr,
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue xDataXmlSetFuncPtr,
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue yDataXmlSetFuncPtr,
                [MarshalAs(UnmanagedType.LPStr)] string inputName, [MarshalAs(UnmanagedType.LPStr)] string variation);

            /// <summary>
            /// ASCII counterpart of the variable-values call; its string is parsed by the same XML
            /// routine.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetVariableValues(UInt64 uddInputPtr,
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue varvalXmlSetFuncPtr,
                [MarshalAs(UnmanagedType.LPStr)] string inputName);

            /// <summary>
            /// ASCII counterpart of the image call; its result is returned without conversion.
            /// </summary>
            [DllImport("DocGeneratorPlugin")]
            public static extern bool IUDDInput_GetImage(UInt64 uddInputPtr,
                CoreDotNet.Util.MarshalUtil.SetAsciiStringReturnValue imageXmlPtr,
                [MarshalAs(UnmanagedType.LPStr)] string inputName);
        }
        #endregion
    }
}
