/*
 * Static helpers that let scripting code create COM objects through a proxy interface and describe
 * COM variant types as readable type names. CreateObject asks the proxy for a dispatch ID inside a
 * scope, then wraps that ID together with the same scope ID and proxy in an ADispatchWrapper.
 * Scopes come from GetNewCOMObjectScope and are handed back through ReleaseCOMObjectScope, so a
 * caller obtains a scope before creating objects in it. DispatchTypeToIronPythonType and
 * TypeToIronPythonType turn type information into text for messages such as
 * ParameterTypeIsUnsupportedException. PInvokeProxyAPI exposes one shared proxy held in a static
 * field.
 */
using System;

using Melmedex.Prireza.CoreCOMScripting.Exceptions;
using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreCOMScripting.COM;
using Melmedex.Prireza.CoreCOMScripting.Communication;
using Melmedex.Prireza.CoreDotNet.Services;


namespace Melmedex.Prireza.CoreCOMScripting.Util
{
    /// <summary>
    /// @brief A set of COM and PInvoke utility functions.
    /// </summary>
    public class COMUtil
    {
        /// <summary>
        /// @brief Get the ICOMProxyAPI interface.
        /// </summary>
        public static ICOMProxyAPI PInvokeProxyAPI
        {
            // Every read returns the same instance, created by the static field initializer before
            // the class is first used.
            get { return _instance; }
        }

        /// <summary>
        /// @brief Create an instance of a COM object through it's progID.
        /// </summary>
        public static ADispatchWrapper CreateObject(ICOMProxyAPI proxyAPI, int scopeID, string progID)
        {
            // -1 is the "not created" marker tested below; it survives to that test only if the
            // proxy itself returns -1, because a thrown error leaves the method first.
            int dispatchID = -1;
            
            try
            {
                dispatchID = proxyAPI.GetIDispatchForProgID(scopeID, progID);
            }
            catch (Exception e)
            {
                // Only the inner message text is carried over, prefixed with the progID, so
                // callers receive a plain Exception rather than the proxy's exception type.
                throw new Exception("Error executing CreateObject(" + progID + "):" + e.Message);
            }

            // A proxy that returns -1 without throwing is reported as a failed lookup, separately
            // from a thrown error.
            if (dispatchID == -1)
            {
                throw new Exception("Could not create IDispatch for progID=" + progID +
                    ". Not registered?");
            }

            // The wrapper gets the same scope ID and proxy that produced the dispatch ID, since a
            // dispatch ID is used together with its scope.
            return new ADispatchWrapper(scopeID, dispatchID, proxyAPI);
        }

        /// <summary>
        /// @brief Creates a new scope to corral COM objects in.
        /// </summary>
        public static int GetNewCOMObjectScope(ICOMProxyAPI proxyAPI)
        {
            // The returned integer is the scope ID that callers pass to CreateObject and later to
            // ReleaseCOMObjectScope.
            return proxyAPI.CreateNewCOMObjectScope();
        }

        /// <summary>
        /// @brief Releases a scope and the objects within.
        /// </summary>
        public static void ReleaseCOMObjectScope(ICOMProxyAPI proxyAPI, int scopeID)
        {
            proxyAPI.ReleaseCOMObjectScope(scopeID);
        }

        /// <summary>
        /// @brief Converts a dispatchInfoblock to an iron python type.
        /// </summary>
        public static string DispatchTypeToIronPythonType(DispatchTypeInfo dt)
        {
            // For pointers the pointee is described instead of VT_PTR itself; e.g. VT_PTR to
            // VT_BSTR yields "string", and a pointer to a user-defined type named Foo yields
            // "Foo*". Only one level of indirection is examined.
            if (dt.COMType == EVartype.VT_PTR)
            {
                if (dt.COMPointeeType == EVartype.VT_USERDEFINED)
                    return dt.COMUserDefinedPointeeType + "*";
                else
                    return TypeToIronPythonType(dt.COMPointeeType);
            }
            else
            {
                return TypeToIronPythonType(dt.COMType);
            }
        }

        /// <summary>
        /// @brief Converts an EVartype to an iron python type.
        /// </summary>
        public static string TypeToIronPythonType(EVartype t)
        {
            // Each case returns a fixed label; any value equal to none of the listed members gives
            // "*UNKNOWN*".
            switch (t)
            {
                // VT_EMPTY and VT_NULL share the label "null", so the text cannot tell them apart.
                case EVartype.VT_EMPTY: return "null";
                case EVartype.VT_NULL: return "null";
                case EVartype.VT_I2: return "short";
                case EVartype.VT_I4: return "long";
                case EVartype.VT_R4: return "double";
                case EVartype.VT_R8: return "long double";
                case EVartype.VT_CY: return "currency";
                case EVartype.VT_DATE: return "date";
                case EVartype.VT_BSTR: return "string";
                case EVartype.VT_DISPATCH: return "IDispatch";
                case EVartype.VT_ERROR: return "SCODE";
                case EVartype.VT_BOOL: return "bool";
                // VT_VARIANT is labelled as a structured array rather than as a single variant.
                case EVartype.VT_VARIANT: return "Structured Array";
                case EVartype.VT_UNKNOWN: return "IUnknown";
                // Types without a script-side name return their enum member name as text, as here
                // and in most cases below.
                case EVartype.VT_DECIMAL: return "VT_DECIMAL";
                
                // Sized integers use C-style names; e.g. VT_UI4 gives "unsigned long" and VT_I8
                // gives "long long".
                case EVartype.VT_I1: return "byte";
                case EVartype.VT_UI1: return "unsigned byte";
                case EVartype.VT_UI2: return "unsigned short";
                case EVartype.VT_UI4: return "unsigned long";
                case EVartype.VT_I8: return "long long";
                case EVartype.VT_UI8: return "unsigned long long";
                
                case EVartype.VT_INT: return "int";
                case EVartype.VT_UINT: return "unsigned int";
                
                case EVartype.VT_VOID: return "void";
                case EVartype.VT_HRESULT: return "VT_HRESULT";
                case EVartype.VT_PTR: return "VT_PTR";
                case EVartype.VT_SAFEARRAY: return "VT_SAFEARRAY";
                case EVartype.VT_CARRAY: return "VT_CARRAY";
                case EVartype.VT_USERDEFINED: return "VT_USERDEFINED";
                // Narrow and wide string pointers both collapse to "string", the same label as
                // VT_BSTR.
                case EVartype.VT_LPSTR: return "string";
                case EVartype.VT_LPWSTR: return "string";

                case EVartype.VT_RECORD: return "VT_RECORD";
                case EVartype.VT_INT_PTR: return "VT_INT_PTR";
                case EVartype.VT_UINT_PTR: return "VT_UINT_PTR";
                case EVartype.VT_FILETIME: return "VT_FILETIME";
                case EVartype.VT_BLOB: return "VT_BLOB";
                case EVartype.VT_STREAM: return "VT_STREAM";
                case EVartype.VT_STORAGE: return "VT_STORAGE";
                case EVartype.VT_STREAMED_OBJECT: return "VT_STREAMED_OBJECT";
                case EVartype.VT_STORED_OBJECT: return "VT_STORED_OBJECT";
                case EVartype.VT_BLOB_OBJECT: return "VT_BLOB_OBJECT";
                case EVartype.VT_CF: return "VT_CF";
                case EVartype.VT_CLSID: return "VT_CLSID";
                case EVartype.VT_VERSIONED_STREAM: return "VT_VERSIONED_STREAM";
                case EVartype.VT_BSTR_BLOB: return "VT_BSTR_BLOB";
                case EVartype.VT_VECTOR: return "VT_VECTOR";
                case EVartype.VT_ARRAY: return "VT_ARRAY";
                
                // Flag-like members such as VT_BYREF match only when the value equals exactly that
                // member.
                case EVartype.VT_BYREF: return "VT_BYREF";
                case EVartype.VT_RESERVED: return "VT_RESERVED";
                case EVartype.VT_ILLEGAL: return "VT_ILLEGAL";

                default: return "*UNKNOWN*";
            }
        }

        /// <summary>
        /// Singleton instance of the COMProxyAP interface.
        /// </summary>
        private static PInvokeCOMProxyAPI _instance = new PInvokeCOMProxyAPI();
    }
}
