using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;

using Melmedex.Prireza.CoreCOMScripting.Variant;
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.CoreDotNet.Services;
using Melmedex.Prireza.CoreCOMScripting.COM;
using Melmedex.Prireza.CoreCOMScripting.Exceptions;
using Melmedex.Prireza.CoreCOMScripting.Util;

namespace Melmedex.Prireza.CoreCOMScripting.Variant
{
    /// <summary>
    /// @brief Represents the definition of an ADispatchWrapper. It's a container of function
    /// definitions that permits adding and CommandMatch functions.
    /// </summary>
    public class DispatchDefinition
    {
        public DispatchDefinition(ADispatchWrapper wrapper)
        {
            _parentWrapper = wrapper;
        }

        /// <summary>
        /// @brief Return the wrapper we are associated with.
        /// </summary>
        public ADispatchWrapper DispatchWrapper
        {
            get { return _parentWrapper; }
        }

        /// <summary>
        /// @brief Set/Get the name of this dispatch object.
        /// </summary>
        public string Name
        {
            get { return _name; }

            set { _name = value; }
        }

        /// <summary>
        /// @brief Set/Get the doc string of this dispatch object.
        /// </summary>
        public string HelpString
        {
            get { return _doc; }

            set { _doc = value; }
        }

        /// <summary>
        /// @brief Add a function definition to this definition of a dispatch object.
        /// </summary>
        public void AddFunction(DispatchFunctionDefinition funcDef)
        {
            if (!_funcMap.ContainsKey(funcDef.Name))
                _funcMap[funcDef.Name] = new List<DispatchFunctionDefinition>();
            _funcMap[funcDef.Name].Add(funcDef);
            _sortedFunctionNames = null;
        }

        /// <summary>
        /// @brief Returns a list of functions that match a regular expression pattern string.
        /// </summary>
        public List<DispatchFunctionDefinition> FindMatching(string patternString)
        {
            Regex regEx = new Regex(patternString, RegexOptions.IgnoreCase);

            List<DispatchFunctionDefinition> matches = new List<DispatchFunctionDefinition>();
            foreach (KeyValuePair<string, List<DispatchFunctionDefinition>> pair in _funcMap)
            {
                if (regEx.IsMatch(pair.Key))
                {
                    matches.AddRange(pair.Value);
                    continue;
                }

                foreach (DispatchFunctionDefinition defFunc in pair.Value)
                    if (regEx.IsMatch(defFunc.IronPythonSignature))
                        matches.Add(defFunc);
            }

            return matches;
        }

        /// <summary>
        /// @brief Determine if the object has a specific method.
        /// </summary>
        public bool HasMethod(string functionName)
        {
            return _funcMap.ContainsKey(functionName);
        }

        /// <summary>
        /// @brief Returns a list of function definitions that exactly match the passed in
        /// function name.
        /// </summary>
        public List<DispatchFunctionDefinition> FindExact(string functionName)
        {
            List<DispatchFunctionDefinition> result = null;
            if (_funcMap.TryGetValue(functionName, out result))
                return result;

            return null;
        }

        /// <summary>
        /// @brief Returns a list of function definitions that exactly match the passed in
        /// function name and argument count.
        /// </summary>
        public List<DispatchFunctionDefinition> FindExact(string functionName,
            int numArgs)
        {
            List<DispatchFunctionDefinition> result = null;
            if (_funcMap.TryGetValue(functionName, out result))
            {
                List<DispatchFunctionDefinition> sortedByArgumentDefs = new List<DispatchFunctionDefinition>();
                int totalArgs = 0;
                foreach (DispatchFunctionDefinition fnDef in result)
                {
                    totalArgs =
                      (fnDef.Parameters == null)
                          ? 0 : fnDef.Parameters.Count;
                    if (totalArgs == numArgs)
                        sortedByArgumentDefs.Add(fnDef);
                }

                return sortedByArgumentDefs;
            }

            return null;
        }

        /// <summary>
        /// Returns the sorted function name list.
        /// </summary>
        public List<string> FunctionNames
        {
            get
            {
                if (_sortedFunctionNames == null)
                {
                    _sortedFunctionNames = new List<string>(_funcMap.Keys);
                    _sortedFunctionNames.Sort();
                }

                return _sortedFunctionNames;
            }
        }

        /// <summary>
        /// @brief Initialize the DispatchDefinition from the output of an RPCServer call.
        /// </summary>
        public bool InitializeFromXML(string xmlSource)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlSource);

                // Strip off the extra name. Just pass the dispatchtype xml child
                // and the function xml child nodes.
                XmlNode rootNode = doc.SelectSingleNode("IDispatchInfo");
                _doBuildDefinitionHeader(this, rootNode);
                _doBuildFunctionDefinitions(this, rootNode);
                return true;
            }
            catch (Exception exc)
            {
                UserMessager.AddErrorMessage(exc, "While decoding IDispatch information");
                return false;
            }
        }

        /// <summary>
        /// @brief Initialize the dispatch definition header (type information).
        /// </summary>        
        static private void _doBuildDefinitionHeader(DispatchDefinition def, XmlNode rootNode)
        {
            XmlNode dispatchNode =
                rootNode.SelectSingleNode("DispatchType");
            def.Name = dispatchNode.SelectSingleNode("Name").InnerText;
            def.HelpString = dispatchNode.SelectSingleNode("Doc").InnerText;
        }

        /// <summary>
        /// @brief Initialize the dispath definition function list from the
        /// XML output of an rpcserver call.
        /// </summary>
        static private void _doBuildFunctionDefinitions(DispatchDefinition def, XmlNode rootNode)
        {
            XmlNode funcsNode = rootNode.SelectSingleNode("Functions");
            DispatchFunctionDefinition funcDef;

            foreach (XmlNode currentFunctionNode in funcsNode.SelectNodes("Function"))
            {
                funcDef = new DispatchFunctionDefinition(def);
                funcDef.Name = currentFunctionNode.SelectSingleNode("Name").InnerText;
                funcDef.HelpString = currentFunctionNode.SelectSingleNode("Doc").InnerText;

                // Initialize the return type information.
                _doInitReturnType(funcDef, currentFunctionNode);

                // Initialize the argument list.
                _doInitParams(funcDef, currentFunctionNode);

                def.AddFunction(funcDef);
            }
        }

        /// <summary>
        /// @brief Initialize the function return type.
        /// </summary>
        static private void _doInitReturnType(DispatchFunctionDefinition funcDef,
            XmlNode funcNode)
        {
            _doInitDispatchTypeInfo(funcDef.ReturnType, funcNode.SelectSingleNode("Return"));
        }

        /// <summary>
        /// @brief Initialize the function parameters from the RPC server call.
        /// </summary>
        static private void _doInitParams(DispatchFunctionDefinition funcDef,
            XmlNode funcNode)
        {
            funcDef.NumOptional = 0;

            DispatchFunctionParameter param;
            XmlNode varTypeNode;
            foreach (XmlNode currentParamNode in funcNode.SelectNodes("Param"))
            {
                param = new DispatchFunctionParameter();
                param.Name = currentParamNode.SelectSingleNode("Name").InnerText;

                varTypeNode = currentParamNode.SelectSingleNode("VarType");
                _doInitDispatchTypeInfo(param, varTypeNode);

                if (param.Optional = _doGetOptional(varTypeNode))
                    funcDef.NumOptional++;

                funcDef.Parameters.Add(param);
            }
        }

        /// <summary>
        /// @brief Determine if the node has an optional element and what the value is.
        /// </summary>
        static private bool _doGetOptional(XmlNode node)
        {
            XmlNode optionalNode =
                node.SelectSingleNode("Optional");

            if (optionalNode == null)
                return false;

            try
            {
                return Boolean.Parse(optionalNode.InnerText);
            }
            catch (Exception exc)
            {
                UserMessager.AddErrorMessage(exc, "Wrong 'optional' flag in function parameters: 'true' or 'false' required");
                return false;
            }
        }

        /// <summary>
        /// @brief Initialize a dispatch type information from an xml node.
        /// </summary>
        static private void _doInitDispatchTypeInfo(DispatchTypeInfo info, XmlNode node)
        {
            info.COMType = (EVartype)
                Int32.Parse(node.SelectSingleNode("BasicType").InnerText);

            if (info.COMType ==
                EVartype.VT_PTR)
            {
                info.COMPointeeType = (EVartype)
                    Int32.Parse(node.SelectSingleNode("PointeeType").InnerText);

                if (info.COMPointeeType == EVartype.VT_USERDEFINED)
                {
                    info.COMUserDefinedPointeeType =
                        node.SelectSingleNode("PointeeUserType").InnerText;
                }
            }
        }

        /// <summary>
        /// @brief The wrapper we are associated with.
        /// </summary>
        private ADispatchWrapper _parentWrapper = null;

        /// <summary>
        /// @brief The name of this definition.
        /// </summary>
        private string _name = "";

        /// <summary>
        /// @brief The help string associated with this dispatch object.
        /// </summary>
        private string _doc = "";

        /// <summary>
        /// @brief Function map keyed by function names for searching.
        /// </summary>
        private Dictionary<string, List<DispatchFunctionDefinition>> _funcMap =
            new Dictionary<string, List<DispatchFunctionDefinition>>();

        /// <summary>
        /// @brief Sorted list of individual function names.
        /// </summary>
        private List<string> _sortedFunctionNames = null;
    }
}
