/*
 * Small helpers of the connector: UTF-8 text and byte arrays, and element-by-element comparison
 * of two collections.
 */
using System;
using System.Collections.Generic;
using System.Text;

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
