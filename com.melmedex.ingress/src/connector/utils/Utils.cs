/*
 * Small helpers of the connector: UTF-8 text and byte arrays, and element-by-element comparison
 * of two collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace com.melmedex.ingress.connector.utils
{
    public class Utils
    {
        public static byte[] StringToUTF8ByteArray(String text)
        {
            return new UTF8Encoding(false).GetBytes(text);
        }

        public static String UTF8ByteArrayToString(byte[] bytes)
        {
            String text = new UTF8Encoding(false).GetString(bytes);
            // XmlSerializer may write a byte order mark; it is no part of the text.
            return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        /// <summary>The XML text of an object.</summary>
        public static String ToXml(XmlSerializer serializer, object o)
        {
            using (MemoryStream m = new MemoryStream())
            {
                serializer.Serialize(m, o);
                return UTF8ByteArrayToString(m.ToArray());
            }
        }

        /// <summary>Reads an object from XML text, without DTDs or outside resources.</summary>
        public static object FromXml(XmlSerializer serializer, String xml)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(new MemoryStream(StringToUTF8ByteArray(xml)), settings))
                return serializer.Deserialize(reader);
        }

        /// <summary>
        /// Whether two collections hold equal items in the same order (two nulls are equal).
        /// </summary>
        public static bool CollectionEquals<T>(IEnumerable<T> a, IEnumerable<T> b)
        {
            if (a == null || b == null)
                return a == null && b == null;
            IEnumerator<T> ea = a.GetEnumerator(), eb = b.GetEnumerator();
            while (true)
            {
                bool hasA = ea.MoveNext(), hasB = eb.MoveNext();
                if (hasA != hasB)
                    return false;
                if (!hasA)
                    return true;
                if (!Object.Equals(ea.Current, eb.Current))
                    return false;
            }
        }
    }
}
