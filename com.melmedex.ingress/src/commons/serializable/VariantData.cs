namespace com.melmedex.ingress.commons.serializable { using System.Xml.Serialization; 

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.melmedex.com/ingress/commons/serializable")]
[System.Xml.Serialization.XmlRootAttribute("variantData", Namespace="http://www.melmedex.com/ingress/commons/serializable", IsNullable=false)]
public partial class VariantData {
    public VariantDataType type;
    /// <summary>A single value as invariant text (dates in round-trip form, doubles exact).</summary>
    public string value;
    /// <summary>The items of a LIST.</summary>
    [XmlElementAttribute("item")]
    public VariantData[] items;
    /// <summary>The entries of a MAP.</summary>
    [XmlElementAttribute("entry")]
    public VariantDataMapEntry[] entries;
    /// <summary>The referent of a HARD_REFERENCE or SOFT_REFERENCE.</summary>
    public ReferenceData reference;
}
}
