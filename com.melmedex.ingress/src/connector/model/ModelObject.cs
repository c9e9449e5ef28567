/*
 * Keeps a repository item in memory and converts it to and from XML. Deserialize parses XML into
 * ModelObjectData, and CreateModelObject with its Create* helpers copies that data into the
 * fields. Serialize runs the reverse path through CreateSerializable and the Serialize* helpers.
 * Properties holds every value by name, while DynamicProperties records the category of names
 * added through AddProperty, so both maps must change together for those names. Children caches
 * child objects by name, and GetChild fills it from the Repository on demand, so Repository must
 * be set before lookups or check-in status checks.
 */
using com.melmedex.ingress.commons.serializable;
using com.melmedex.ingress.connector.utils;
using com.melmedex.ingress.connector.model.spec;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace com.melmedex.ingress.connector.model {
    public partial class ModelObject : Reference {
        public const String SYSTEM_PATH = "/System";
        public const String VERSIONS_NAME = "Versions";
        /// <summary>
        /// VERSIONS_PATH is SYSTEM_PATH joined with VERSIONS_NAME. IsUnderVersionControl tests the
        /// same prefix as a literal with a trailing slash.
        /// </summary>
        public const String VERSIONS_PATH = "/System/Versions";

        /// <summary>
        /// file and container are set only through SetFile and SetContainer. CreateSerializable
        /// gives file precedence when both are true.
        /// </summary>
        private bool file;
        private bool container;
        private Dictionary<String, ModelObject> children;
        private Dictionary<String, String> dynamicProperties;
        private Dictionary<String, Variant> properties;
        private ModelSpec spec;
        private Repository repository;
        private String typename;
        private ModelObjectData data;

        public Dictionary<String, ModelObject> Children {
            get { return children; }
            set { children = value; }
        }

        public Dictionary<String, String> DynamicProperties {
            get { return dynamicProperties; }
            set { dynamicProperties = value; }
        }

        public Dictionary<String, Variant> Properties {
            get { return properties; }
            set { properties = value; }
        }

        public ModelSpec Spec {
            get { return spec; }
            set { spec = value; }
        }

        public Repository Repository {
            get { return repository; }
            set { repository = value; }
        }

        public String Typename {
            get { return typename; }
            set { typename = value; }
        }

        protected ModelObjectData Data {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Starts with empty maps and a fresh ModelSpec, so a new object has no properties, and the
        /// named property getters throw until values are stored.
        /// </summary>
        public ModelObject() {
            ArchiveId = "";
            Children = new Dictionary<String, ModelObject>();
            DynamicProperties = new Dictionary<String, String>();
            Properties = new Dictionary<String, Variant>();
            Spec = new ModelSpec();
        }

        /// <summary>
        /// ValidateName throws InvalidNameException when the name fails ModelSpec.IsValidItemName
        /// or already exists in Properties, so this never overwrites a value. It then stores the
        /// category in DynamicProperties and the value in Properties under the same key.
        /// </summary>
        public void AddProperty(String category, String propertyName, Variant value) {
            ValidateName(propertyName);
            DynamicProperties[propertyName] = category;
            Properties[propertyName] = value;
        }

        /// <summary>
        /// Encodes the XML text as UTF-8 bytes, parses them into ModelObjectData and hands the
        /// result to CreateModelObject.
        /// </summary>
        public static ModelObject Deserialize(String xml) {

            XmlSerializer s = new XmlSerializer(typeof(ModelObjectData));
            byte[] byteArray = Utils.StringToUTF8ByteArray(xml);
            MemoryStream m = new MemoryStream(byteArray);
            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTD processing prohibited and no resolver, input carrying a DOCTYPE makes the
            // reader throw, and no external resource is fetched while parsing.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlReader reader = XmlReader.Create(m, settings);

            ModelObjectData data = (ModelObjectData)s.Deserialize(reader);

            return CreateModelObject(data);
        }

        /// <summary>
        /// Copies each serialized field onto a new object. Repository is left unset, so callers
        /// attach it before GetChild or GetCheckinStatus. basicType sets at most one of the file
        /// and container flags.
        /// </summary>
        public static ModelObject CreateModelObject(ModelObjectData serializable) {

            ModelObject modelObject = new ModelObject();

            modelObject.ArchiveId = serializable.archiveId;
            modelObject.DynamicProperties = CreateDynamicPropertiesMap(serializable.dynamicPropertiesMap);
            modelObject.SetFile(serializable.basicType == ReferenceDataBasicType.FILE);
            modelObject.SetContainer(serializable.basicType == ReferenceDataBasicType.CONTAINER);
            modelObject.Name = serializable.refName;
            modelObject.Parent = Reference.CreateReference(serializable.parentRef);
            modelObject.Path = serializable.path;
            modelObject.Properties = CreatePropertiesMap(serializable.propertiesMap);
            modelObject.Spec = CreateSpec(serializable.specData);
            modelObject.Children = CreateChildren(serializable.childDataMap);
            modelObject.Data = serializable;

            return modelObject;

        }

        /// <summary>
        /// Builds lightweight child stubs keyed by name that hold only the archive id, name, path,
        /// container flag and typename. When two entries share a name, the later one replaces the
        /// earlier. A null array yields an empty map.
        /// </summary>
        public static Dictionary<String, ModelObject> CreateChildren(ReferenceDataMapEntry[] references) {
            Dictionary<String, ModelObject> children = new Dictionary<string, ModelObject>();
            if (references != null) {
                foreach (ReferenceDataMapEntry entry in references) {
                    ReferenceData data = entry.value;

                    ModelObject referent = new ModelObject();
                    referent.ArchiveId = data.archiveId;
                    referent.Name = data.refName;
                    referent.Path = data.path;
                    referent.SetContainer(data.basicType == ReferenceDataBasicType.CONTAINER);
                    referent.Typename = data.typename;

                    children[referent.Name] = referent;
                }
            }
            return children;
        }


        /// <summary>
        /// Wraps each value in a STRING Variant and reads it back with GetString, storing it under
        /// the entry key.
        /// </summary>
        public static Dictionary<String, String> CreateDynamicPropertiesMap(MapDataEntry[] items) {
            Dictionary<String, String> dynamicProperties = new Dictionary<String, String>();
            foreach (MapDataEntry item in items) {
                Variant v = new Variant(VariantDataType.STRING, item.value);
                dynamicProperties[item.key] = (v != null) ? v.GetString() : "";
            }

            return dynamicProperties;
        }

        public static ModelSpec CreateSpec(ModelSpecData serializableModel) {
            return ModelSpec.CreateSpec(serializableModel);
        }

        public void SetContainer(Boolean container) {
            this.container = container;
        }

        public void SetFile(Boolean file) {
            this.file = file;
        }

        /// <summary>
        /// Rebuilds each property Variant from its serialized form under the entry key. A repeated
        /// key keeps the last value.
        /// </summary>
        public static Dictionary<String, Variant> CreatePropertiesMap(VariantDataMapEntry[] sprops) {

            Dictionary<String, Variant> properties = new Dictionary<String, Variant>();
            foreach (VariantDataMapEntry mi in sprops) {

                String key = mi.key;
                VariantData v = mi.value;
                Variant vi = Variant.CreateVariant(v);

                properties[key] = vi;
            }
            return properties;
        }

        /// <summary>
        /// Reads the checkinPolicy and checkedOutBy properties and delegates to the static
        /// overload. Both properties must be present, or the dictionary lookup throws.
        /// </summary>
        public CheckinStatus GetCheckinStatus() {
            String policy = Properties["checkinPolicy"].GetString();
            String owner = Properties["checkedOutBy"].GetString();
            return GetCheckinStatus(this, policy, owner);
        }

        //Static
        public static CheckinStatus GetCheckinStatus(ModelObject obj, String policy, String owner) {
            // Policy flags are matched as substrings, and lockingEnabled is checked before
            // checkinDisabled. An admin counts as the owner. Policy "lockingEnabled" with user
            // "u1", owner "u2" and no admin gives LOCKED_BY_ANOTHER_USER. Policy "" with owner ""
            // gives CHECKED_IN. Policy "checkinDisabled" gives CHECKIN_DISABLED whatever the
            // owner.
            String user = obj.Repository.CurrentUser;
            Boolean isAdmin = obj.Repository.AdminUser;
            if (policy.Contains("lockingEnabled")) {
                return user != null && (isAdmin || user.Equals(owner)) ? CheckinStatus.LOCKED_BY_CURRENT_USER
                        : CheckinStatus.LOCKED_BY_ANOTHER_USER;
            } else if (!policy.Contains("checkinDisabled")) {
                if (owner.Equals("")) {
                    return CheckinStatus.CHECKED_IN;
                } else {
                    return user != null && (isAdmin || user.Equals(owner)) ? CheckinStatus.CHECKED_OUT_BY_CURRENT_USER
                            : CheckinStatus.CHECKED_OUT_BY_ANOTHER_USER;
                }
            } else
                return CheckinStatus.CHECKIN_DISABLED;
        }

        /// <summary>
        /// Looks in the Children cache first, then asks the Repository for Path plus "/" plus the
        /// name and caches a hit, so later calls skip the repository. For Path "/a" and name "b",
        /// the lookup path is "/a/b". The child's Repository is overwritten with this one so its
        /// own lookups use the same repository. Returns null when neither source has the child.
        /// </summary>
        public ModelObject GetChild(String name) {
            ModelObject child = Children.ContainsKey(name) ? Children[name] : null;
            if (child == null && this.Repository != null) {
                child = this.Repository.FindByPath(Path + "/" + name);
                if (child != null) {
                    Children[name] = child;
                }
            }

            if (child != null)
                child.Repository = this.Repository;

            return child;
        }

        public Dictionary<String, ModelObject>.KeyCollection GetChildNames() {
            return Children.Keys;
        }

        /// <summary>
        /// For each object whose ArchiveId equals this one, adds this object's
        /// Data.comparisonFormats. Any other object is asked for its own formats by calling this
        /// method with a one-element list, where the ids match and its own Data is used; an object not
        /// read from the server has none. The result is the union of all sets, not their intersection.
        /// </summary>
        public HashSet<String> GetComparisonFormats(List<ModelObject> objsToCompare) {
            HashSet<String> commonComparisonFormats = new HashSet<string>();

            foreach (ModelObject obj in objsToCompare) {
                if (obj.ArchiveId.Equals(ArchiveId)) {
                    commonComparisonFormats.UnionWith(Data != null ? Data.comparisonFormats : new String[0]);
                } else {
                    List<ModelObject> nestedObjsToCompare = new List<ModelObject>();
                    nestedObjsToCompare.Add(obj);
                    commonComparisonFormats.UnionWith(obj.GetComparisonFormats(nestedObjsToCompare));
                }
            }

            return commonComparisonFormats;
        }

        public DateTime GetCreationTime() {
            return Properties["creationTime"].GetDate();
        }

        public String GetCreator() {
            return Properties["creator"].GetString();
        }

        /// <summary>
        /// Walks a slash-separated relative path one segment at a time through GetChild, so each
        /// step may load from the repository. For "a/b" it returns GetChild("a").GetChild("b"), and
        /// it stops with null at the first missing segment.
        /// </summary>
        public ModelObject GetDescendent(String path) {
            ModelObject descendent = this;
            foreach (String s in path.Split('/')) {
                descendent = descendent.GetChild(s);
                if (descendent == null) {
                    break;
                }
            }
            return descendent;
        }

        public DateTime GetExpirationDate() {
            return Properties["expirationDate"].GetDate();
        }

        public ModelObject GetLifecycleHistory() {
            return GetChild("__lifecycleHistory__");
        }

        public String GetLifecycleStageName() {
            return Properties["lifecycleStage"].GetString();
        }

        public DateTime GetModificationTime() {
            return Properties["modificationTime"].GetDate();
        }

        public String GetModifiedBy() {
            return Properties["modifiedBy"].GetString();
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an absent name instead of
        /// returning null. The named getters in this class behave the same way.
        /// </summary>
        public Variant GetProperty(String name) {
            return Properties[name];
        }

        public PropertySpec GetPropertySpec(String name) {
            return Spec.GetPropertySpec(name);
        }

        public List<String> GetStatusFlags() {
            return Properties["statusFlags"].GetStringList();
        }

        /// <summary>
        /// Prefers the spec's type name. Typename, which CreateChildren fills for children, is used
        /// when Spec is null or names no type.
        /// </summary>
        public String GetTypeName() {
            return (Spec != null && Spec.TypeName != null) ? Spec.TypeName : Typename;
        }

        public Boolean HasChild(String name) {
            return GetChild(name) != null;
        }

        public Boolean HasLifecycle() {
            return HasChild("__lifecycleHistory__");
        }

        public Boolean HasPermission(String action) {
            return HasPermission(this, action);
        }

        //Static
        public static bool HasPermission(ModelObject obj, string action) {
            // Permission is an exact, case-sensitive match of the action in the
            // __allowed_actions__ string list, and that property must exist.
            bool isAllowed = false;
            Variant allowed = obj.GetProperty("__allowed_actions__");
            List<String> actions = allowed.GetStringList();
            isAllowed = actions.Contains(action);

            return isAllowed;
        }

        public Boolean IsArchived() {
            return !String.IsNullOrEmpty(this.ArchiveId);
        }

        public Boolean IsContainer() {
            return container;
        }

        /// <summary>
        /// Only perishable objects can expire. The expiration date is compared with local
        /// DateTime.Now, so a date one second in the past gives true and any future date gives
        /// false.
        /// </summary>
        public Boolean IsExpired() {
            bool expired = false;
            if (IsPerishable()) {
                DateTime now = DateTime.Now;
                DateTime expire = Properties["expirationDate"].GetDate();
                expired = now.CompareTo(expire) > 0;
            }

            return expired;
        }

        public Boolean IsFile() {
            return file;
        }

        public Boolean IsInternal() {
            // True if the spec marks the type internal or the object's own __isInternal__ property
            // is true.
            return Spec.Internal || Properties["__isInternal__"].GetBoolean();
        }

        public Boolean IsModified() {
            Variant variant;
            Properties.TryGetValue("__vm-modifiedFromBaseline__", out variant);
            return variant != null ? variant.GetBoolean() : false;
        }

        public Boolean IsPerishable() {
            return Properties["perishable"].GetBoolean();
        }

        public Boolean IsUnderVersionControl() {
            // An object counts as versioned when __vm-voi__ has non-blank text and its path is
            // outside the versions area. With a voi, path "/a/x" gives true and
            // "/System/Versions/x" gives false.
            Variant v;
            Properties.TryGetValue("__vm-voi__", out v);
            String voi = v != null ? v.ToString() : null;
            Boolean result = false;
            if (voi != null && !voi.Trim().Length.Equals(0)) {
                result = !Path.StartsWith("/System/Versions/");
            }
            return result;
        }

        public bool IsUpdateExpirationOnMod() {
            return Properties["updateExpirationOnMod"].GetBoolean();
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown name before anything is removed.
        /// </summary>
        public ModelObject RemoveChild(String name) {
            ModelObject child = Children[name];
            Children.Remove(name);
            return child;
        }

        public void RemoveChildren() {
            Children.Clear();
        }

        /// <summary>
        /// Removes only names registered through AddProperty, taking them out of both maps. Values
        /// stored with SetUserProperty stay in Properties.
        /// </summary>
        public void RemoveProperty(String name) {
            if (DynamicProperties.ContainsKey(name)) {
                Properties.Remove(name);
                DynamicProperties.Remove(name);
            }
        }

        /// <summary>
        /// Builds the serializable form and writes it to memory. ToArray still returns the written
        /// bytes after the stream is closed, and they are decoded as UTF-8.
        /// </summary>
        public String Serialize() {
            com.melmedex.ingress.commons.serializable.ModelObjectData data = CreateSerializable(this);

            XmlSerializer s = new XmlSerializer(typeof(com.melmedex.ingress.commons.serializable.ModelObjectData));
            MemoryStream m = new MemoryStream();

            s.Serialize(m, data);
            m.Close();

            String serializedData = Utils.UTF8ByteArrayToString(m.ToArray());

            return serializedData;
        }

        /// <summary>
        /// Flattens the object for XML. Children are written as references only, and childDataMap
        /// stays unset when there are none. File takes precedence over container, and anything else
        /// is written as MODEL.
        /// </summary>
        public static ModelObjectData CreateSerializable(ModelObject modelObject) {
            ModelObjectData ret = new ModelObjectData();
            ret.archiveId = modelObject.ArchiveId;
            if (modelObject.Children != null && modelObject.Children.Count > 0) {
                ret.childDataMap = SerializeChildren(modelObject.Children.Values);
            }
            ret.dynamicPropertiesMap = SerializeDynamicProperties(modelObject.DynamicProperties);
            if (modelObject.IsFile()) {
                ret.basicType = ReferenceDataBasicType.FILE;
            } else if (modelObject.IsContainer()) {
                ret.basicType = ReferenceDataBasicType.CONTAINER;
            } else {
                ret.basicType = ReferenceDataBasicType.MODEL;
            }
            ret.refName = modelObject.Name;
            ret.parentRef = CreateReferenceData(modelObject.Parent);
            ret.path = modelObject.Path;
            ret.propertiesMap = SerializeProperties(modelObject.Properties);
            ret.specData = (modelObject.Spec != null) ? modelObject.Spec.Serialize() : null;

            ret.typename = modelObject.GetTypeName();

            return ret;
        }

        public static VariantDataMapEntry[] SerializeProperties(Dictionary<String, Variant> dictionary) {
            VariantDataMapEntry[] ret = new VariantDataMapEntry[dictionary.Count];
            int index = 0;
            foreach (KeyValuePair<String, Variant> entry in dictionary) {
                VariantDataMapEntry sEntry = new VariantDataMapEntry();
                sEntry.key = entry.Key;
                sEntry.value = (entry.Value != null) ? entry.Value.CreateSerializable() : null;

                ret[index++] = sEntry;
            }
            return ret;
        }

        public static MapDataEntry[] SerializeDynamicProperties(Dictionary<String, String> dictionary) {
            MapDataEntry[] ret = new MapDataEntry[dictionary.Count];
            int index = 0;
            foreach (KeyValuePair<String, String> entry in dictionary) {
                MapDataEntry sEntry = new MapDataEntry();
                sEntry.key = entry.Key;
                sEntry.value = entry.Value;
                ret[index++] = sEntry;
            }
            return ret;
        }

        /// <summary>
        /// Returns null for a null collection. Each child is converted with CreateReferenceData and
        /// keyed by its refName, in the dictionary's enumeration order.
        /// </summary>
        public static ReferenceDataMapEntry[] SerializeChildren(Dictionary<String, ModelObject>.ValueCollection valueCollection) {
            if (valueCollection == null) {
                return null;
            }
            ReferenceDataMapEntry[] ret = new ReferenceDataMapEntry[valueCollection.Count];

            for (int i = 0; i < ret.Length; i++) {
                ReferenceData sChild = CreateReferenceData(System.Linq.Enumerable.ElementAt(valueCollection, i));
                ReferenceDataMapEntry dataEntry = new ReferenceDataMapEntry();
                dataEntry.key = sChild.refName;
                dataEntry.value = sChild;
                ret[i] = dataEntry;
            }
            return ret;
        }

        public void SetPermissions(String action, IEnumerable<ModelObject> permissions) {
            SetPermissions(action, permissions, false);
        }

        /// <summary>
        /// Stores the three retention values that IsPerishable, IsUpdateExpirationOnMod,
        /// GetExpirationDate and IsExpired read back.
        /// </summary>
        public void SetRetentionPolicy(Boolean perishable, Boolean updateExpirationOnMod, DateTime expirationDate) {
            SetUserProperty("perishable", new Variant(VariantDataType.BOOLEAN, perishable));
            SetUserProperty("updateExpirationOnMod", new Variant(VariantDataType.BOOLEAN, updateExpirationOnMod));
            SetUserProperty("expirationDate", new Variant(VariantDataType.DATE, expirationDate));
        }

        public void SetUserProperties(Dictionary<String, Variant> props) {
            foreach (KeyValuePair<String, Variant> entry in props) {
                SetUserProperty(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Adds or overwrites the value without name validation and without a DynamicProperties
        /// entry, unlike AddProperty.
        /// </summary>
        public void SetUserProperty(String name, Variant value) {
            Properties[name] = value;
        }

        private void ValidateName(String name) {
            if (!ModelSpec.IsValidItemName(name, true) || Properties.ContainsKey(name)) {
                throw new InvalidNameException();
            }
        }

    }
}
