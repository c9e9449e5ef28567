namespace com.melmedex.ingress.commons.serializable { using System.Xml.Serialization; 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.melmedex.com/ingress/commons/serializable")]
[System.Xml.Serialization.XmlRootAttribute("searchable", Namespace="http://www.melmedex.com/ingress/commons/serializable", IsNullable=false)]
public enum Searchable {
    
    /// <remarks/>
    ALL,
    
    /// <remarks/>
    ROOT,
    
    /// <remarks/>
    NONE,
}
}
