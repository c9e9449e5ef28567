namespace com.melmedex.ingress.commons.serializable { using System.Xml.Serialization; 
/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.melmedex.com/ingress/commons/serializable")]
public enum VariantDataType {
    
    /// <remarks/>
    LIST,
    
    /// <remarks/>
    BOOLEAN,
    
    /// <remarks/>
    DATE,
    
    /// <remarks/>
    LONG,
    
    /// <remarks/>
    DOUBLE,
    
    /// <remarks/>
    STRING,
    
    /// <remarks/>
    HARD_REFERENCE,
    
    /// <remarks/>
    SOFT_REFERENCE,
    
    /// <remarks/>
    MAP,
    
    /// <remarks/>
    UNDEFINED,
}
}
