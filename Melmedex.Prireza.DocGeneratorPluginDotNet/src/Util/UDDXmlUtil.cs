/*
 * Converts XML strings into input objects, parameter descriptions and string dictionaries, and
 * converts string dictionaries back into block strings through DirectBuildBlock. Each parser sets
 * XmlResolver to null before loading, then walks fixed element names under one root. The two input
 * parsers return their results through an out list and report failures with
 * NGDesktop.AddErrorMessage. The dictionary parsers log the failure and return null. The input
 * parsers choose what to build from the Type element's text and drop types they don't handle.
 */
using System;
using System.Collections.Generic;
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;
using System.Xml;
using Melmedex.Prireza.PluginCoreDotNet.Util;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.Util
{
    public class UDDXmlUtil
    {
        /// <summary>
        /// Both serializers use these names for the outer block and for every dictionary added to
        /// it.
        /// </summary>
        static String kBlockName = "block";
        static String kStringMapName = "StringMap";

        /// <summary>
        /// Expects a UDDInputDataList root with UDDInputData children, each holding Name, Type and
        /// an optional Data. Every created input gets the same inputPtr. The out list stays null
        /// for empty input, unparseable XML or a missing root. It is an empty list when the root
        /// has no children.
        /// </summary>
        public static void GetUDDInputsFromXml(String xmlStr, UInt64 inputPtr, out List<UDDInputData> uddInputs)
        {
            uddInputs = null;
            if (xmlStr == null || xmlStr.Length == 0)
                return;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlStr);
                XmlNode node = xmlDoc.SelectSingleNode("UDDInputDataList");
                if (node != null)
                {
                    // The list is assigned before the loop. If a child without Name or Type throws
                    // partway through, the entries added so far stay in the list.
                    uddInputs = new List<UDDInputData>();
                    foreach (XmlNode inputNode in node.SelectNodes("UDDInputData"))
                    {
                        string name = inputNode.SelectSingleNode("Name").InnerText;
                        string type = inputNode.SelectSingleNode("Type").InnerText;

                        UDDInputData newInput = null;
                        if (type == "Bool")
                        {
                            // An absent Data keeps the default true, but Boolean.TryParse sets
                            // false when it fails. So Data "yes" yields false, while no Data
                            // yields true.
                            bool data = true;
                            XmlNode dataNode = inputNode.SelectSingleNode("Data");
                            if (dataNode != null)
                            {
                                string dataString = dataNode.InnerText;
                                Boolean.TryParse(dataString, out data);
                            }
                            newInput = new UDDInputBool(name, inputPtr, data);

                        }
                        else if (type == "Number")
                        {
                            double data = 0.0;
                            XmlNode dataNode = inputNode.SelectSingleNode("Data");
                            if (dataNode != null)
                            {
                                string dataString = dataNode.InnerText;
                                // Parsing uses the invariant culture, so "2.5" reads as 2.5 under
                                // any locale. "2,5" fails and leaves 0.0.
                                Double.TryParse(dataString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out data);
                            }
                            newInput = new UDDInputDouble(name, inputPtr, data);

                        }
                        else if (type == "Text")
                        {
                            String data = "";
                            XmlNode dataNode = inputNode.SelectSingleNode("Data");
                            if (dataNode != null)
                                data = dataNode.InnerText;
                            newInput = new UDDInputText(name, inputPtr, data);

                        }
                        else if (type == "Trace")
                        {
                            // Trace and Solution inputs read no Data and keep only the name and
                            // the pointer.
                            newInput = new UDDInputTrace(name, inputPtr);
                        }
                        else if (type == "Solution")
                        {
                            newInput = new UDDInputSolution(name, inputPtr);
                        }
                        // Any type other than the five handled names leaves newInput null, and
                        // that entry is dropped.
                        if (newInput != null)
                            uddInputs.Add(newInput);
                    }
                }
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "While reading XML for Inputs");
            }
        }

        /// <summary>
        /// Has the same layout as the input parser, but under a UDDInputParamsList root with
        /// UDDInputParams children that also need a Description. Bool, Number and Text store the
        /// parsed value with the type string. Trace and Solution store four optional text fields
        /// instead.
        /// </summary>
        public static void GetUDDInputParamsFromXml(String xmlStr, out List<UDDInputParams> uddInputs)
        {
            uddInputs = null;
            if (xmlStr == null || xmlStr.Length == 0)
                return;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlStr);
                XmlNode node = xmlDoc.SelectSingleNode("UDDInputParamsList");
                if (node != null)
                {
                    uddInputs = new List<UDDInputParams>();
                    foreach (XmlNode inputNode in node.SelectNodes("UDDInputParams"))
                    {
                        string name = inputNode.SelectSingleNode("Name").InnerText;
                        string description = inputNode.SelectSingleNode("Description").InnerText;
                        string type = inputNode.SelectSingleNode("Type").InnerText;

                        UDDInputParams newInput = null;
                        if (type == "Bool")
                        {
                            bool data = true;
                            XmlNode dataNode = inputNode.SelectSingleNode("Data");
                            if (dataNode != null)
                            {
                                string dataString = dataNode.InnerText;
                                Boolean.TryParse(dataString, out data);
                            }
                            newInput = new UDDInputParams(name, description, type, data);

                        }
                        else if (type == "Number")
                        {
                            double data = 0.0;
                            XmlNode dataNode = inputNode.SelectSingleNode("Data");
                            if (dataNode != null)
                            {
                                string dataString = dataNode.InnerText;
                                Double.TryParse(dataString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out data);
                            }
                            newInput = new UDDInputParams(name, description, type, data);

                        }
                        else if (type == "Text")
                        {
                            String data = "";
                            XmlNode dataNode = inputNode.SelectSingleNode("Data");
                            if (dataNode != null)
                                data = dataNode.InnerText;
                            newInput = new UDDInputParams(name, description, type, data);
                        }
                        else if ((type == "Trace") || (type == "Solution"))
                        {
                            // ReportType, SolutionName, DomainName and Expression each fall back
                            // to an empty string when their element is absent.
                            String reportType = "";
                            XmlNode dataNode = inputNode.SelectSingleNode("ReportType");
                            if (dataNode != null)
                                reportType = dataNode.InnerText;
                            String solutionName = "";
                            dataNode = inputNode.SelectSingleNode("SolutionName");
                            if (dataNode != null)
                                solutionName = dataNode.InnerText;
                            String domainName = "";
                            dataNode = inputNode.SelectSingleNode("DomainName");
                            if (dataNode != null)
                                domainName = dataNode.InnerText;
                            String expression = "";
                            dataNode = inputNode.SelectSingleNode("Expression");
                            if (dataNode != null)
                                expression = dataNode.InnerText;

                            newInput = new UDDInputParams(name, description, type, reportType, 
                                                        solutionName, domainName, expression);
                        }
                        // Unhandled types are skipped. A failure mid-loop keeps the earlier
                        // entries, as in the input parser.
                        if (newInput != null)
                            uddInputs.Add(newInput);
                    }
                }
            }
            catch (Exception e)
            {
                NGDesktop.AddErrorMessage(e, "While reading XML for Input Params");
            }
        }

        /// <summary>
        /// Reads a StringList root whose StringMap children each become one dictionary keyed by
        /// child node name, so
        /// &lt;StringMap&gt;&lt;A&gt;1&lt;/A&gt;&lt;B&gt;2&lt;/B&gt;&lt;/StringMap&gt; gives
        /// {A:"1", B:"2"}. A repeated child name overwrites the earlier value. Empty input logs a
        /// debug line and returns null. A missing StringList root leaves listNode null, and the
        /// resulting exception is logged before null is returned.
        /// </summary>
        public static List<Dictionary<String, String>> XMLStringToListofStringStringDictionary(String XMLString)
        {
            if (XMLString == null || XMLString.Length == 0)
            {
                NGDesktop.LogDebug("XMLStringToListofStringStringDictionary: empty XMLString");
                return null;
            }
            try
            {
                List<Dictionary<string, string>> resultList = new List<Dictionary<string, string>>();

                XmlDocument dataDoc = new XmlDocument();
                dataDoc.XmlResolver = null;
                dataDoc.LoadXml(XMLString);
                XmlNode listNode = dataDoc.SelectSingleNode("StringList");

                foreach (XmlNode mapNode in listNode.SelectNodes("StringMap"))
                {
                    Dictionary<string, string> currentMap = new Dictionary<string, string>();
                    // ChildNodes includes every node kind, not only elements, so a text or comment
                    // child also becomes an entry under its node name, such as #text.
                    foreach (XmlNode dataNode in mapNode.ChildNodes)
                    {
                        currentMap[dataNode.Name] = dataNode.InnerText;
                    }
                    resultList.Add(currentMap);
                }

                return resultList;
            }
            catch (Exception exp)
            {
                NGDesktop.Log(exp, "XMLStringToListofStringStringDictionary");
                return null;
            }
        }

        /// <summary>
        /// Reads a StringMap root whose Data children each hold Name and Value, so
        /// &lt;Data&gt;&lt;Name&gt;k&lt;/Name&gt;&lt;Value&gt;v&lt;/Value&gt;&lt;/Data&gt; adds k →
        /// v. Later duplicates overwrite earlier ones. A Data missing either element throws and is
        /// logged, and the whole call then returns null rather than a partial map.
        /// </summary>
        public static Dictionary<String, String> XMLStringToStringStringDictionaryEx(String XMLString)
        {
            if (XMLString == null || XMLString.Length == 0)
            {
                NGDesktop.LogDebug("XMLStringToStringStringDictionaryEx: empty XMLString");
                return null;
            }
            try
            {
                Dictionary<string, string> resultSet = new Dictionary<string, string>();

                XmlDocument dataDoc = new XmlDocument();
                dataDoc.XmlResolver = null;
                dataDoc.LoadXml(XMLString);
                XmlNode MapNode = dataDoc.SelectSingleNode("StringMap");

                foreach (XmlNode dataNode in MapNode.SelectNodes("Data"))
                {
                    String dataName = dataNode.SelectSingleNode("Name").InnerText;
                    String dataValue = dataNode.SelectSingleNode("Value").InnerText;
                    resultSet[dataName] = dataValue;
                }

                return resultSet;
            }
            catch (Exception exp)
            {
                NGDesktop.Log(exp, "XMLStringToListofStringStringDictionaryEx");
                return null;
            }
        }

        /// <summary>
        /// The argument is cast with as, so a Dictionary&lt;String,String&gt; passes through
        /// unchanged. Any other IDictionary implementation reaches AddDictionary as null.
        /// </summary>
        public static String StringStringDictionaryToCBlockString(IDictionary<String, String> inputStrings)
        {
            DirectBuildBlock block = new DirectBuildBlock(kBlockName);
            block.AddDictionary<String>(kStringMapName, inputStrings as Dictionary<String, String>);
            return block.ToString();
        }

        /// <summary>
        /// Adds every dictionary, in order, under the same StringMap name, so the block holds one
        /// map per list element. An empty list yields a block with no maps, and a null list throws
        /// from the foreach.
        /// </summary>
        public static String ListofStringStringDictionaryToCBlockString(IList<Dictionary<String, String>> inputStrings)
        {
            DirectBuildBlock block = new DirectBuildBlock(kBlockName);
            foreach (Dictionary<String,String> dict in inputStrings)
            {
                block.AddDictionary<String>(kStringMapName, dict);
            }
            return block.ToString();
        }
        
    }
}
