/*
 * Carries data across the managed/unmanaged boundary. A static constructor picks the string width
 * once per process, two parsers turn XML text into a list or a string-to-string dictionary, and a
 * builder packs strings into a block string. Both parsers return null for empty input and for any
 * parse failure, and they log the cause, so the result alone does not tell the two cases apart.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.CoreDotNet.Services;
using Melmedex.Prireza.CoreDotNet;

namespace Melmedex.Prireza.CoreDotNet.Util
{
    /// <summary>
    /// Helper class to marshal between managed and unmanaged code
    /// </summary>
    public class MarshalUtil
    {
        #region Delegates for marshaling

        /// <summary>
        /// Handler for passing a ASCII string return value from caller to callee.
        /// </summary>
        /// <param name="stringRetVal">The string return value to be passed.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetAsciiStringReturnValue(
            [MarshalAs(UnmanagedType.LPStr)]
			string stringRetVal);

        /// <summary>
        /// Handler for passing a UNICODE string return value from caller to callee.
        /// </summary>
        /// <param name="stringRetVal">The string return value to be passed.</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SetUnicodeStringReturnValue(
            [MarshalAs(UnmanagedType.LPWStr)]
			string stringRetVal);

        #endregion

        /// <summary>
        /// This runs after the field initializers, so it overrides the initial true: strings are
        /// wide except when the platform reports Unix.
        /// </summary>
        static MarshalUtil()
        {
            m_bMarshalAsUnicode = !(Environment.OSVersion.Platform == PlatformID.Unix);
        }

        /// <summary>
        /// Callers read this to choose between the ASCII and the Unicode return-value delegate.
        /// </summary>
        public static bool SupportUnicode {
            get { return m_bMarshalAsUnicode;} 
        }


        public static List<string> XMLStringToList(string XMLString)
        {
            if (XMLString == null || XMLString.Length == 0)
            {
                Logger.LogDebug("XMLStringToList: empty XMLString");
                return null;
            }
            try
            {
                List<String> resultList = new List<String>();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // With no resolver, LoadXml does not fetch external DTDs or entities that the
                // input refers to.
                doc.XmlResolver = null;
                doc.LoadXml(XMLString);
                // The root element must be named StringList; if it is missing, root is null, the
                // next line throws, and the catch returns null. Example:
                // <StringList><string>a</string><string>b</string></StringList> yields ["a", "b"].
                System.Xml.XmlNode root = doc.SelectSingleNode("StringList");
                System.Xml.XmlNodeList subList = root.SelectNodes("string");
                foreach (System.Xml.XmlNode node in subList)
                {
                    resultList.Add(node.InnerText);
                }
                return resultList;
            }
            catch(Exception e)
            {
                Logger.Log(e, "XMLStringToList");
                return null;
            }
        }

        public static Dictionary<string, string> XMLStringToStringStringDictionary(string XMLString)
        {
            if (XMLString == null || XMLString.Length == 0)
            {
                Logger.LogDebug("XMLStringToStringStringDictionary: empty XMLString");
                return null;
            }
            try
            {
                Dictionary<string, string> resultDictionary = new Dictionary<string, string>();
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(XMLString);
                System.Xml.XmlNode root = doc.SelectSingleNode("StringMap");
                System.Xml.XmlNodeList pairs = root.ChildNodes;
                foreach (System.Xml.XmlNode node in pairs)
                {
                    // Each child's element name becomes the key and its text the value; a repeated
                    // name overwrites the earlier entry, so
                    // <StringMap><k>1</k><k>2</k></StringMap> yields {k: "2"}.
                    resultDictionary[node.Name] = node.InnerText;
                }
                return resultDictionary;
            }
            catch(Exception e)
            {
                Logger.Log(e, "XMLStringToStringStringDictionary");
                return null;
            }
        }

        public static string ToCBlockString(IEnumerable<string> inputStrings)
        {
            // The block and list names come from the private fields below, so the reader of this
            // string must use those same names.
            DirectBuildBlock inputBlock = new DirectBuildBlock(kBlockName);
            inputBlock.AddStringList(kStringsName, inputStrings);
            return inputBlock.ToString();
        }

        private static bool m_bMarshalAsUnicode = true;
        private static string kBlockName = "block";
        private static string kStringsName = "strings";
    }
}
