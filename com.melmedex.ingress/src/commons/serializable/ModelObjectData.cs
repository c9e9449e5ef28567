namespace com.melmedex.ingress.commons.serializable { using System.Xml.Serialization; 

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.SerializableAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.melmedex.com/ingress/commons/serializable")]
[System.Xml.Serialization.XmlRootAttribute("modelObjectData", Namespace="http://www.melmedex.com/ingress/commons/serializable", IsNullable=false)]
public partial class ModelObjectData {
    public string archiveId;
    public string refName;
    public string path;
    public string typename;
    public ReferenceDataBasicType basicType;
    public ReferenceData parentRef;
    public ModelSpecData specData;
    public ReferenceDataMapEntry[] childDataMap;
    public MapDataEntry[] dynamicPropertiesMap;
    public VariantDataMapEntry[] propertiesMap;
    public string[] comparisonFormats;
}
}
