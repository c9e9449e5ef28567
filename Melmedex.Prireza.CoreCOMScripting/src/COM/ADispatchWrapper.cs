using System;
using System.Collections.Generic;
using System.Dynamic;

using Melmedex.Prireza.CoreCOMScripting.Communication;
using Melmedex.Prireza.CoreCOMScripting.Variant;

namespace Melmedex.Prireza.CoreCOMScripting.COM
{
    /// <summary>
    /// A host object (IDispatch) held by its handle in a COM object scope. In Python it behaves as the host
    /// object: its methods, as the host describes them, are called by name.
    /// </summary>
    public class ADispatchWrapper : DynamicObject, IDisposable
    {
        private readonly int _scopeID;
        private readonly int _dispatchID;
        private readonly ICOMProxyAPI _proxyAPI;
        private DispatchDefinition _definition = null;
        private bool _disposed = false;

        public ADispatchWrapper(int scopeID, int dispatchID, ICOMProxyAPI proxyAPI)
        {
            _scopeID = scopeID;
            _dispatchID = dispatchID;
            _proxyAPI = proxyAPI;
        }

        public int ScopeID
        {
            get { return _scopeID; }
        }

        public ICOMProxyAPI ProxyAPI
        {
            get { return _proxyAPI; }
        }

        public int DispatchHandle
        {
            get { return _dispatchID; }
        }

        /// <summary>
        /// The object's methods, asked of the host once.
        /// </summary>
        public DispatchDefinition Definition
        {
            get
            {
                if (_definition == null)
                {
                    CheckNotDisposed();
                    string xml;
                    DispatchDefinition definition = new DispatchDefinition(this);
                    if (!_proxyAPI.GetIDispatchDefinition(_scopeID, _dispatchID, out xml) || !definition.InitializeFromXML(xml))
                        throw new Exception("Could not get the definition of IDispatch " + _dispatchID);
                    _definition = definition;
                }
                return _definition;
            }
        }

        /// <summary>
        /// Calls a method of the host object, picking the overload that takes this many arguments.
        /// </summary>
        public object Invoke(string functionName, object[] args)
        {
            CheckNotDisposed();
            List<DispatchFunctionDefinition> overloads = Definition.FindExact(functionName);
            if (overloads == null)
                throw new MissingMemberException("'" + Definition.Name + "' object has no attribute '" + functionName + "'");
            int numArgs = (args == null) ? 0 : args.Length;
            DispatchFunctionDefinition function = overloads.Find(f => numArgs <= f.Parameters.Count && numArgs >= f.Parameters.Count - f.NumOptional);
            if (function == null)
                function = overloads[0];
            return function.doInvoke(_dispatchID, args, function.ReturnType.COMType != EVartype.VT_VOID);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = null;
            if (Definition.FindExact(binder.Name) == null)
                return false;
            result = new Method(this, binder.Name);
            return true;
        }

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = null;
            if (Definition.FindExact(binder.Name) == null)
                return false;
            result = Invoke(binder.Name, args);
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return Definition.FunctionNames;
        }

        /// <summary>
        /// The handle, as it is passed to the host for a VT_DISPATCH argument.
        /// </summary>
        public override string ToString()
        {
            return _dispatchID.ToString();
        }

        /// <summary>
        /// Releases the handle (once); the wrapper is not used again afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            _proxyAPI.ReleaseIDispatch(_scopeID, _dispatchID);
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException("IDispatch " + _dispatchID, "The object was released");
        }

        /// <summary>
        /// A method of a host object, as Python sees it before calling it.
        /// </summary>
        private class Method : DynamicObject
        {
            private readonly ADispatchWrapper _owner;
            private readonly string _name;

            public Method(ADispatchWrapper owner, string name)
            {
                _owner = owner;
                _name = name;
            }

            public override bool TryInvoke(InvokeBinder binder, object[] args, out object result)
            {
                result = _owner.Invoke(_name, args);
                return true;
            }

            public override string ToString()
            {
                List<DispatchFunctionDefinition> overloads = _owner.Definition.FindExact(_name);
                return string.Join(Environment.NewLine, overloads.ConvertAll(f => f.IronPythonSignature));
            }
        }
    }
}
