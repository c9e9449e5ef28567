namespace com.melmedex.ingress.commons.serializable { using System.Xml.Serialization; 

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.melmedex.com/ingress/commons/serializable")]
public partial class ReferenceDataMapEntry {
    public string key;
    public ReferenceData value;
}
}
