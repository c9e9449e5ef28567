/*
 * Describes one dispatch method (name, parameters, optional count, return type) and invokes it.
 * doInvoke checks the argument count and the return-value expectation, then marshals each supplied
 * argument through its parameter. It sends the call through the proxy API of the owning
 * DispatchDefinition's wrapper and converts the parsed reply into a Python object when a value is
 * expected. The IronPython-style signature is built on first use and reused in every error
 * message.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Melmedex.Prireza.CoreCOMScripting.Communication;
using Melmedex.Prireza.CoreCOMScripting.Exceptions;
using Melmedex.Prireza.CoreCOMScripting.Util;

using IronPython.Runtime.Types;
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.CoreDotNet.Services;
namespace Melmedex.Prireza.CoreCOMScripting.Variant
{
    public class DispatchFunctionDefinition
    {
        #region Fields and ctor
        public DispatchFunctionDefinition(DispatchDefinition dispDef)
        {
            _dispatchDefinition = dispDef;
        }

        /// <summary>
        /// Set independently of the parameters' Optional flags; doInvoke's minimum argument count
        /// uses this value, not the flags.
        /// </summary>
        private int _numOptionalParams = 0;
        private string _name = "";
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int NumOptional
        {
            get { return _numOptionalParams; }
            set { _numOptionalParams = value; }
        }

        private string _help = "";
        public string HelpString
        {
            get { return _help; }
            set { _help = value; }
        }

        private DispatchTypeInfo _returnType = new DispatchTypeInfo(EVartype.VT_VOID);
        private List<DispatchFunctionParameter> _params = new List<DispatchFunctionParameter>();
        /// <summary>
        /// Null until IronPythonSignature is first read and cached afterwards, so later changes to
        /// Name, Parameters or ReturnType do not show in it.
        /// </summary>
        private string _ironPythonSig = null;
        private DispatchDefinition _dispatchDefinition;

        public DispatchTypeInfo ReturnType
        {
            get { return _returnType; }
        }

        public List<DispatchFunctionParameter> Parameters
        {
            get { return _params; }
        }

        public string IronPythonSignature
        {
            get
            {
                if (_ironPythonSig == null)
                {
                    _ironPythonSig = _buildIronPythonSignature();
                }
                return _ironPythonSig;
            }
        }
        #endregion

        #region IronPython signature
        private string _buildIronPythonSignature()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Name);
            sb.Append("(");
            // Suppresses the separator before the first parameter only.
            bool bSkipComma = true;
            foreach (DispatchFunctionParameter param in _params)
            {
                if (!bSkipComma)
                    sb.Append(", ");

                if (param.Optional) sb.Append("[");
                sb.Append(COMUtil.DispatchTypeToIronPythonType(param));
                sb.Append(" ");
                sb.Append(param.Name);
                bSkipComma = false;
                if (param.Optional) sb.Append(" /*optional*/]");
            }

            sb.Append(")");
            string returnTypeName = COMUtil.DispatchTypeToIronPythonType(_returnType);
            if (returnTypeName != "void")
            {
                sb.Append(" -> ");
                sb.Append(returnTypeName);
            }

            return sb.ToString();
        }
        #endregion

        #region Invoke
        public object doInvoke(int dispatchID, object[] args, bool bExpectReturnValue)
        {
            int iNumberOfArgsProvided = (args == null) ? 0 : args.Length;
            // E.g. 3 parameters with NumOptional 1: 2 or 3 arguments pass, while 1 or 4 throw. A
            // null args array counts as zero arguments.
            int iMinNumberOfArgsExpected = _params.Count - _numOptionalParams;
            if (iNumberOfArgsProvided > _params.Count)
            {
                throw new Exception(IronPythonSignature + " expects no more than " + _params.Count + " arguments. Too many arguments: " + iNumberOfArgsProvided);
            }
            if (iNumberOfArgsProvided < iMinNumberOfArgsExpected)
            {
                throw new Exception(IronPythonSignature + " expects at least " + iMinNumberOfArgsExpected + " arguments. " + iNumberOfArgsProvided + " arguments provided");
            }

            if (bExpectReturnValue)
            {
                if (_returnType.COMType == EVartype.VT_VOID)
                {
                    throw new Exception(IronPythonSignature + " return void but is called with expectation of a return value");
                }
            }
            else
            {
                if (_returnType.COMType != EVartype.VT_VOID)
                {
                    // Only logged; the call still proceeds and the value is discarded.
                    Logger.Log(IronPythonSignature + " has a non-void return but is called with ignore-return", 1, "_doInvoke");
                }
            }

            List<DispatchInvokeParamBlock> callArgs = new List<DispatchInvokeParamBlock>();
            // Only supplied arguments are marshaled, in order, so omitted trailing optional
            // parameters are simply absent from the call block.
            for (int i = 0; i < iNumberOfArgsProvided; i++)
            {
                callArgs.Add(_params[i].MarshalArgumentAsVariantBlock(args[i]));
            }

            DispatchInvokeBlock callBlock = new DispatchInvokeBlock(_name, callArgs);
            DispatchMethodInvokeResponse iResponse = null;

            // The scope comes from the owning wrapper, so the definition must belong to a
            // DispatchDefinition whose wrapper is set.
            int scopeID = _dispatchDefinition.DispatchWrapper.ScopeID;

            string responseXML;
            bool bInvokeResult = ProxyAPI.InvokeIDispatchMethod(scopeID, dispatchID, callBlock, out responseXML);

            if (bInvokeResult)
            {
                try
                {
                    iResponse = new DispatchMethodInvokeResponse();
                    // The reply is parsed even when no value is expected, so malformed response
                    // XML still throws.
                    iResponse.Initialize(responseXML);
                    if (bExpectReturnValue)
                    {
                        return VariantUtil.PythonObjectFromResponse(ProxyAPI, scopeID, iResponse);
                    }
                    return null;
                }
                catch (Exception e)
                {
                    // Reported to the user, then rethrown to the caller.
                    UserMessager.AddErrorMessage(e, "While parsing response for " + callBlock.Name);
                    throw (e);//rethrow
                }
            }
            // Reached only when the proxy reports a false CallStatus.
            throw new Exception("Call failed. Logs or message window will have more details");
        }

        /// <summary>
        /// Reads through the wrapper on each access rather than keeping its own reference.
        /// </summary>
        ICOMProxyAPI ProxyAPI
        {
            get
            {
                return _dispatchDefinition.DispatchWrapper.ProxyAPI;
            }
        }
        #endregion
    }
}
