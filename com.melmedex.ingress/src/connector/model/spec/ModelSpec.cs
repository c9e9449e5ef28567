/*
 * The specification of an item type: its name, whether it is internal, and its property
 * declarations. Converts to and from ModelSpecData, and checks item and property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using com.melmedex.ingress.commons.serializable;
using com.melmedex.ingress.connector.utils;

namespace com.melmedex.ingress.connector.model.spec
{
    public class ModelSpec
    {
        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ModelSpecData));

        public string TypeName { get; set; }

        public bool Internal { get; set; }

        public Dictionary<string, PropertySpec> PropertySpecs { get; private set; }

        public ModelSpec()
        {
            PropertySpecs = new Dictionary<string, PropertySpec>();
        }

        public PropertySpec GetPropertySpec(string name)
        {
            PropertySpec spec;
            return PropertySpecs.TryGetValue(name, out spec) ? spec : null;
        }

        /// <summary>
        /// A name is valid when it is not empty, has no surrounding spaces, is not "." or "..", and holds none of
        /// / \ : * ? " &lt; &gt; |. A property name may not start with "__", which marks the server's own properties.
        /// </summary>
        public static bool IsValidItemName(string name, bool isPropertyName)
        {
            if (string.IsNullOrEmpty(name) || name.Trim() != name || name == "." || name == "..")
                return false;
            if (name.IndexOfAny("/\\:*?\"<>|".ToCharArray()) >= 0)
                return false;
            return !(isPropertyName && name.StartsWith("__"));
        }

        public static ModelSpec CreateSpec(ModelSpecData data)
        {
            ModelSpec spec = new ModelSpec();
            if (data == null)
                return spec;
            spec.TypeName = data.typeName;
            spec.Internal = data.isInternal;
            foreach (PropertySpecData p in data.propertySpecs ?? new PropertySpecData[0])
                spec.PropertySpecs[p.name] = new PropertySpec { Name = p.name, Type = p.type, Category = p.category };
            return spec;
        }

        public ModelSpecData Serialize()
        {
            ModelSpecData data = new ModelSpecData();
            data.typeName = TypeName;
            data.isInternal = Internal;
            data.propertySpecs = PropertySpecs.Values.Select(p => new PropertySpecData { name = p.Name, type = p.Type, category = p.Category }).ToArray();
            return data;
        }

        /// <summary>The XML text of a spec, as the server sends it.</summary>
        public string SerializeToString()
        {
            return Utils.ToXml(serializer, Serialize());
        }

        public static ModelSpec Deserialize(string xml)
        {
            return CreateSpec((ModelSpecData)Utils.FromXml(serializer, xml));
        }
    }
}
