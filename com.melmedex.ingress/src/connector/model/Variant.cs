/*
 * A value of one VariantDataType: a boolean, date, long, double or string, a reference, a list of
 * variants or a map of them. Two variants are equal when their types and values are, lists item by
 * item and maps key by key. Serialize writes VariantData as XML; Deserialize reads it back exactly
 * (dates to the tick, doubles to the last bit).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using com.melmedex.ingress.commons.serializable;
using com.melmedex.ingress.connector.utils;

namespace com.melmedex.ingress.connector.model
{
    /// <summary>
    /// Wraps a value together with its VariantDataType tag. The constructor normalises some types
    /// on the way in, and the typed getters unbox or cast the stored object straight back out.
    /// CreateVariant(VariantData) rebuilds a Variant tree recursively from the XML-bound
    /// VariantData tree, and CreateSerializable walks the tree in the opposite direction. Serialize
    /// and Deserialize join these steps to Utils through a single XmlSerializer shared by every
    /// instance. Equality, hashing and ToString all look inside LIST and MAP contents instead of
    /// comparing the containers themselves.
    /// </summary>
    public class Variant
    {
        /// <summary>
        /// Built once for the VariantData type and reused by every Serialize and Deserialize call.
        /// </summary>
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(VariantData));

        private VariantDataType type;
        private object value;

        /// <summary>
        /// A variant of a type and a value: bool, DateTime, a whole number, a number, string, Reference,
        /// an array or list of variants (LIST), or a dictionary of them (MAP).
        /// </summary>
        public Variant(VariantDataType type, object value)
        {
            this.type = type;
            switch (type)
            {
                // Converting here means GetLong's unboxing cast works for any numeric or string
                // input. For example, an int 5 is stored as long 5, and a null input becomes 0.
                case VariantDataType.LONG: this.value = Convert.ToInt64(value, CultureInfo.InvariantCulture); break;
                case VariantDataType.DOUBLE: this.value = Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
                // A null input becomes an empty list, so a LIST value is never null. Copying also
                // runs the lazy Select sequences passed in by CreateVariant exactly once. Later
                // changes to the caller's collection do not show up here.
                case VariantDataType.LIST: this.value = value == null ? new List<Variant>() : new List<Variant>((IEnumerable<Variant>)value); break;
                // MAP dictionaries and References are kept as given, not copied.
                default: this.value = value; break;
            }
        }

        public VariantDataType Type
        {
            get { return type; }
        }

        public object Value
        {
            get { return value; }
        }

        public static Variant CreateVariant(List<string> strings)
        {
            // The lazy sequence of STRING variants is turned into a list by the constructor's
            // copy.
            return new Variant(VariantDataType.LIST, strings.Select(s => new Variant(VariantDataType.STRING, s)));
        }

        public static Variant CreateVariant(VariantData data)
        {
            // A null result is what lets list items and map values that are null survive a round
            // trip.
            if (data == null)
                return null;
            switch (data.type)
            {
                case VariantDataType.LIST:
                    // A missing items array yields an empty LIST, not a null one.
                    return new Variant(data.type, (data.items ?? new VariantData[0]).Select(CreateVariant));
                case VariantDataType.MAP:
                    Dictionary<string, Variant> map = new Dictionary<string, Variant>();
                    foreach (VariantDataMapEntry entry in data.entries ?? new VariantDataMapEntry[0])
                        map[entry.key] = CreateVariant(entry.value);
                    return new Variant(data.type, map);
                case VariantDataType.HARD_REFERENCE:
                case VariantDataType.SOFT_REFERENCE:
                    return new Variant(data.type, Reference.CreateReference(data.reference));
                case VariantDataType.BOOLEAN:
                    // bool.Parse ignores case, so it reads the "True" that CreateSerializable
                    // writes.
                    return new Variant(data.type, bool.Parse(data.value));
                case VariantDataType.DATE:
                    // RoundtripKind restores the DateTimeKind carried by the "o" text. A trailing
                    // Z gives Utc, and no offset gives Unspecified.
                    return new Variant(data.type, DateTime.Parse(data.value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
                case VariantDataType.LONG:
                    return new Variant(data.type, long.Parse(data.value, CultureInfo.InvariantCulture));
                case VariantDataType.DOUBLE:
                    return new Variant(data.type, double.Parse(data.value, CultureInfo.InvariantCulture));
                default:
                    // STRING and any other remaining types keep the raw text unchanged.
                    return new Variant(data.type, data.value);
            }
        }

        public VariantData CreateSerializable()
        {
            VariantData data = new VariantData();
            data.type = type;
            switch (type)
            {
                case VariantDataType.LIST:
                    // Null list items become null VariantData, and CreateVariant reads them back
                    // as null.
                    data.items = GetList().Select(v => v == null ? null : v.CreateSerializable()).ToArray();
                    break;
                case VariantDataType.MAP:
                    // Entries are written in the dictionary's enumeration order.
                    data.entries = GetMap().Select(kv => new VariantDataMapEntry { key = kv.Key, value = kv.Value == null ? null : kv.Value.CreateSerializable() }).ToArray();
                    break;
                case VariantDataType.HARD_REFERENCE:
                case VariantDataType.SOFT_REFERENCE:
                    data.reference = Reference.CreateReferenceData(GetReference());
                    break;
                case VariantDataType.DATE:
                    // The "o" format writes seven fractional digits of seconds plus the kind, so
                    // ticks and DateTimeKind come back intact.
                    data.value = GetDate().ToString("o", CultureInfo.InvariantCulture);
                    break;
                case VariantDataType.DOUBLE:
                    // "R" writes enough digits to parse back to the identical double; for example,
                    // 0.1 is written as "0.1".
                    data.value = GetDouble().ToString("R", CultureInfo.InvariantCulture);
                    break;
                default:
                    // This covers LONG, BOOLEAN and STRING; a boolean is written as "True" or
                    // "False".
                    data.value = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
                    break;
            }
            return data;
        }

        public string Serialize()
        {
            return Utils.ToXml(serializer, CreateSerializable());
        }

        public static Variant Deserialize(string xml)
        {
            return CreateVariant((VariantData)Utils.FromXml(serializer, xml));
        }

        /// <summary>
        /// Each getter is a plain unboxing cast. Asking for the wrong type throws
        /// InvalidCastException, so calling GetLong on a DOUBLE fails even when the number is
        /// whole.
        /// </summary>
        public bool GetBoolean() { return (bool)value; }

        public DateTime GetDate() { return (DateTime)value; }

        public long GetLong() { return (long)value; }

        public double GetDouble() { return (double)value; }

        public string GetString() { return (string)value; }

        public object GetObject() { return value; }

        public Reference GetReference() { return (Reference)value; }

        public List<Variant> GetList() { return (List<Variant>)value; }

        public Dictionary<string, Variant> GetMap() { return (Dictionary<string, Variant>)value; }

        public List<string> GetStringList()
        {
            // Every item must hold a string; a null item makes this throw.
            return GetList().Select(v => v.GetString()).ToList();
        }

        /// <summary>Adds the references of a LIST to <paramref name="list"/> and returns it.</summary>
        public List<Reference> GetReferenceList(List<Reference> list)
        {
            // Appends to whatever the list already holds and does not clear it first.
            list.AddRange(GetList().Select(v => v.GetReference()));
            return list;
        }

        /// <summary>"String" for STRING, "HardReference" for HARD_REFERENCE.</summary>
        public string GetTypeName()
        {
            // Splits on underscores and capitalises each word before joining. For example, LONG
            // gives "Long" and SOFT_REFERENCE gives "Soft" + "Reference".
            return string.Concat(type.ToString().Split('_').Select(w => w.Substring(0, 1) + w.Substring(1).ToLowerInvariant()));
        }

        public bool IsEmpty()
        {
            // A null value counts as empty for every type.
            if (value == null)
                return true;
            if (type == VariantDataType.LIST)
                return GetList().Count == 0;
            if (type == VariantDataType.MAP)
                return GetMap().Count == 0;
            // Other types with a value are never empty, so a LONG holding 0 is not empty.
            return type == VariantDataType.STRING && GetString().Length == 0;
        }

        public bool IsMultivalued()
        {
            return type == VariantDataType.LIST;
        }

        public bool IsReference()
        {
            return type == VariantDataType.HARD_REFERENCE || type == VariantDataType.SOFT_REFERENCE;
        }

        public override bool Equals(object obj)
        {
            Variant other = obj as Variant;
            if (other == null || other.type != type)
                return false;
            // If both values are null they are equal; if only one is null they are not.
            if (value == null || other.value == null)
                return value == other.value;
            if (type == VariantDataType.LIST)
                return Utils.CollectionEquals(GetList(), other.GetList());
            if (type == VariantDataType.MAP)
            {
                Dictionary<string, Variant> a = GetMap(), b = other.GetMap();
                // The comparison ignores order: counts must match, and each key must exist in the
                // other map with a value that Object.Equals accepts, including two null values.
                return a.Count == b.Count && a.All(kv => b.ContainsKey(kv.Key) && Object.Equals(kv.Value, b[kv.Key]));
            }
            // This uses the boxed value's own Equals, so for example a Reference compares with its
            // own rules.
            return value.Equals(other.value);
        }

        public override int GetHashCode()
        {
            // LIST and MAP contents add nothing to the hash, which keeps it consistent with
            // content-based Equals without walking the items. As a result, all lists share one
            // hash.
            return type.GetHashCode() ^ (value == null || type == VariantDataType.LIST || type == VariantDataType.MAP ? 0 : value.GetHashCode());
        }

        public override string ToString()
        {
            if (value == null)
                return null;
            if (type == VariantDataType.LIST)
                return string.Join(",", GetList().Select(v => v == null ? "" : v.ToString()));
            if (type == VariantDataType.MAP)
                return string.Join(",", GetMap().Select(kv => kv.Key + "=" + kv.Value));
            // This uses invariant formatting but not the "R" or "o" formats, so the text can
            // differ from what Serialize writes.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
