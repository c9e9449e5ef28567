/*
 * Exposes the COM proxy operations as serialized requests. Each method builds a DirectBuildBlock
 * named after the operation, adds its FunctionName and arguments, passes the block's string form
 * to the injected ICallMarshalMechanism, and reads the XmlNode it returns. _parseResponse turns
 * the known child elements of that node into a dictionary keyed by the same names used for request
 * fields. Callers index that dictionary directly, so a reply lacking an expected element raises
 * KeyNotFoundException. ReleaseCOMObjectScope, AddRef and ReleaseIDispatch ignore the reply.
 */
using System.Xml;
using System.Xml.XPath;
using System.Collections.Generic;
using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.CoreCOMScripting.Communication
{
    public class MarshaledCOMProxyAPI : ICOMProxyAPI
    {
        /// <summary>
        /// Performs the actual transport; every method depends on it filling the response node.
        /// </summary>
        private ICallMarshalMechanism _helper;
        public MarshaledCOMProxyAPI(ICallMarshalMechanism helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// Element names shared by requests and replies; ScopeID and DispatchID appear in both
        /// directions, so renaming one changes both.
        /// </summary>
        private static string kFuncNameKey = "FunctionName";
        private static string kDispatchPointerKey = "DispatchPointer";
        private static string kScopeIDKey = "ScopeID";
        private static string kAddRefKey = "AddRef";
        private static string kDispatchIDKey = "DispatchID";
        private static string kProgIDKey = "ProgID";
        private static string kInvokeResponseKey = "InvokeResponse";
        private static string kDispatchInfoKey = "IDispatchInfo";
        private static string kCallStatusKey = "CallStatus";

        /// <summary>
        /// Starts every request: e.g. _namedFunc("AddRef") yields a block named AddRef with a
        /// FunctionName entry of AddRef, to which callers then append arguments.
        /// </summary>
        private DirectBuildBlock _namedFunc(string name)
        {
            DirectBuildBlock docBlock = new DirectBuildBlock(name);
            docBlock.Add(kFuncNameKey, name);
            return docBlock;
        }

        private void _addDispatchPointer(DirectBuildBlock blk, ulong ptr)
        {
            blk.Add(kDispatchPointerKey, ptr);
        }

        private void _addScopeID(DirectBuildBlock blk, int scopeID)
        {
            blk.Add(kScopeIDKey, scopeID);
        }

        private void _addAddRef(DirectBuildBlock blk, bool bAddRef)
        {
            blk.Add(kAddRefKey, bAddRef);
        }

        private void _addProgID(DirectBuildBlock blk, string progID)
        {
            blk.Add(kProgIDKey, progID);
        }

        private void _addDispatchID(DirectBuildBlock blk, int dispatchID)
        {
            blk.Add(kDispatchIDKey, dispatchID);
        }

        /// <summary>
        /// Reads only these five elements, each optional. ScopeID and DispatchID go through
        /// int.Parse and CallStatus through bool.Parse, so malformed text throws FormatException.
        /// IDispatchInfo is kept as the node itself and InvokeResponse as its inner text.
        /// </summary>
        private Dictionary<string, object> _parseResponse(XmlNode response)
        {
            Dictionary<string, object> rsp = new Dictionary<string, object>();
            XmlNode scopeID = response.SelectSingleNode(kScopeIDKey);
            if (scopeID != null) rsp.Add(kScopeIDKey, int.Parse(scopeID.InnerText));
            XmlNode dispatchID = response.SelectSingleNode(kDispatchIDKey);
            if (dispatchID != null) rsp.Add(kDispatchIDKey, int.Parse(dispatchID.InnerText));
            XmlNode callStatus = response.SelectSingleNode(kCallStatusKey);
            if (callStatus != null) rsp.Add(kCallStatusKey, bool.Parse(callStatus.InnerText));
            XmlNode idispatchInfoNode = response.SelectSingleNode(kDispatchInfoKey);
            if (idispatchInfoNode != null) rsp.Add(kDispatchInfoKey, idispatchInfoNode);
            XmlNode invokeResponse = response.SelectSingleNode(kInvokeResponseKey);
            if (invokeResponse != null) rsp.Add(kInvokeResponseKey, invokeResponse.InnerText);
            return rsp;
        }

        public int CreateNewCOMObjectScope()
        {
            DirectBuildBlock call_info = _namedFunc("CreateNewCOMObjectScope");
            XmlNode response;
            _helper.Execute(call_info.ToString(), out response);
            Dictionary<string, object> rspVals = _parseResponse(response);
            // Indexing throws KeyNotFoundException if the reply has no ScopeID; the unboxing cast
            // matches the int stored by _parseResponse.
            return (int)rspVals[kScopeIDKey];
        }

        public void ReleaseCOMObjectScope(int scopeID)
        {
            DirectBuildBlock call_info = _namedFunc("ReleaseCOMObjectScope");
            _addScopeID(call_info, scopeID);
            XmlNode response;
            _helper.Execute(call_info.ToString(), out response);
        }

        public int GetHandleForIDispatch(int scopeID, ulong dispatchPtr, bool addRef)
        {
            DirectBuildBlock call_info = _namedFunc("GetHandleForIDispatch");
            _addDispatchPointer(call_info, dispatchPtr);
            _addScopeID(call_info, scopeID);
            _addAddRef(call_info, addRef);

            XmlNode response;
            _helper.Execute(call_info.ToString(), out response);
            Dictionary<string, object> rspVals = _parseResponse(response);
            // The reply's DispatchID is the handle returned to the caller.
            return (int)rspVals[kDispatchIDKey];
        }
        public int GetIDispatchForProgID(int scopeID, string progID)
        {
            DirectBuildBlock call_info = _namedFunc("GetIDispatchForProgID");
            _addScopeID(call_info, scopeID);
            _addProgID(call_info, progID);
            XmlNode response;
            _helper.Execute(call_info.ToString(), out response);
            Dictionary<string, object> rspVals = _parseResponse(response);
            return (int)rspVals[kDispatchIDKey];
        }

        public void AddRef(int scopeID, int IDispatchID)
        {
            DirectBuildBlock call_info = _namedFunc("AddRef");
            _addScopeID(call_info, scopeID);
            _addDispatchID(call_info, IDispatchID);
            XmlNode response;
            _helper.Execute(call_info.ToString(), out response);
        }

        public void ReleaseIDispatch(int scopeID, int IDispatchID)
        {
            DirectBuildBlock call_info = _namedFunc("ReleaseIDispatch");
            _addScopeID(call_info, scopeID);
            _addDispatchID(call_info, IDispatchID);
            XmlNode response;
            _helper.Execute(call_info.ToString(), out response);
        }

        public bool GetIDispatchDefinition(int scopeID, int iDispatchID, out string dispatchInfoXML)
        {
            DirectBuildBlock call_info = _namedFunc("GetIDispatchDefinition");
            _addScopeID(call_info, scopeID);
            _addDispatchID(call_info, iDispatchID);
            XmlNode response;
            _helper.Execute(call_info.ToString(), out response);
            Dictionary<string, object> rspVals = _parseResponse(response);
            // CallStatus must be present even on failure; otherwise the indexer throws before the
            // status is checked.
            bool bCallStatus = (bool)rspVals[kCallStatusKey];
            if (bCallStatus)
            {
                // OuterXml keeps the IDispatchInfo element itself along with its contents.
                dispatchInfoXML = (rspVals[kDispatchInfoKey] as XmlNode).OuterXml;
            }
            else
            {
                // On failure the out value is an empty string rather than null.
                dispatchInfoXML = "";
            }
            return bCallStatus;
        }

        public bool InvokeIDispatchMethod(int scopeID, int iDispatchID, Block callBlock, out string responseXML)
        {
            DirectBuildBlock call_info = _namedFunc("InvokeIDispatchMethod");
            _addScopeID(call_info, scopeID);
            _addDispatchID(call_info, iDispatchID);
            // The caller's block is nested in the request after the scope and dispatch IDs.
            call_info.Add(callBlock);
            XmlNode response;
            _helper.Execute(call_info.ToString(), out response);
            Dictionary<string, object> rspVals = _parseResponse(response);
            bool bCallStatus = (bool)rspVals[kCallStatusKey];
            if (bCallStatus)
            {
                // This is the InnerText of InvokeResponse, so any markup under it is flattened to
                // text. If CallStatus is true but InvokeResponse is absent, the indexer throws.
                responseXML = (rspVals[kInvokeResponseKey] as string);
            }
            else
            {
                responseXML = "";
            }
            return bCallStatus;
        }
    }
}
