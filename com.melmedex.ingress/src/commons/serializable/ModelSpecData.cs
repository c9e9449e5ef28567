namespace com.melmedex.ingress.commons.serializable { using System.Xml.Serialization; 

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.melmedex.com/ingress/commons/serializable")]
[System.Xml.Serialization.XmlRootAttribute("modelSpecData", Namespace="http://www.melmedex.com/ingress/commons/serializable", IsNullable=false)]
public partial class ModelSpecData {
    public string typeName;
    public bool isInternal;
    [XmlElementAttribute("propertySpec")]
    public PropertySpecData[] propertySpecs;
}
}
