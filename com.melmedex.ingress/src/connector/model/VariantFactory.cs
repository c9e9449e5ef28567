/*
 * Makes variants of the connector's plain values: strings, booleans, whole numbers, string lists
 * and maps of variants.
 */
using System.Collections.Generic;
using com.melmedex.ingress.commons.serializable;

namespace com.melmedex.ingress.connector.model
{
    public class VariantFactory
    {
        public static Variant CreateVariant(string value)
        {
            return new Variant(VariantDataType.STRING, value);
        }

        public static Variant CreateVariant(bool value)
        {
            return new Variant(VariantDataType.BOOLEAN, value);
        }

        /// <summary>
        /// An int argument widens to long and lands here, so it is stored as a LONG.
        /// </summary>
        public static Variant CreateVariant(long value)
        {
            return new Variant(VariantDataType.LONG, value);
        }

        public static Variant CreateVariant(List<string> values)
        {
            // Unlike the other overloads, this one leaves the choice of data type to Variant's own
            // factory.
            return Variant.CreateVariant(values);
        }

        public static Variant CreateVariant(Dictionary<string, Variant> map)
        {
            // The map goes to Variant as given. Its values are already variants, so nesting needs
            // no conversion.
            return new Variant(VariantDataType.MAP, map);
        }
    }
}
