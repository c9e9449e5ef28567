// Stand-in for the data-management server: answers every operation the connector's Repository sends, with real
// work over an in-memory store (objects by path and id, versions, locks, permissions, content, subscriptions).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.melmedex.ingress.commons.serializable;
using com.melmedex.ingress.connector;
using com.melmedex.ingress.connector.model;
using com.melmedex.ingress.connector.model.spec;
using com.melmedex.ingress.connector.schema;
using com.melmedex.ingress.connector.search;

namespace IngressServer
{
    public class RepositoryServer
    {
        public const string Version = "Ingress stand-in server 1.0";

        /// <summary>A stored item: the object, its content, its versions and who has it checked out or locked.</summary>
        private class Item
        {
            public ModelObject Object;
            public string Type;
            public byte[] Content = new byte[0];
            public DateTime Created, Modified;
            public string Creator, ModifiedBy;
            public bool Versioned, Locked;
            public string Owner = "";
            public readonly List<Dictionary<string, Variant>> Snapshots = new List<Dictionary<string, Variant>>();
            public readonly List<Dictionary<string, Variant>> History = new List<Dictionary<string, Variant>>();
        }

        private readonly CSConnector _codec = new CSConnector(null);
        private readonly Dictionary<string, Item> _items = new Dictionary<string, Item>();
        private readonly Dictionary<string, Dictionary<string, long>> _subscriptions = new Dictionary<string, Dictionary<string, long>>();
        private readonly Dictionary<string, ModelSpec> _specs = new Dictionary<string, ModelSpec>();
        private readonly object _lock = new object();
        private string _user;

        /// <summary>Users who may do everything.</summary>
        public readonly HashSet<string> Admins = new HashSet<string>();

        public RepositoryServer()
        {
            foreach (string type in new[] { "File", "Container" })
            {
                ModelSpec spec = new ModelSpec { TypeName = type };
                spec.PropertySpecs["description"] = new PropertySpec { Name = "description", Type = VariantDataType.STRING, Category = "General" };
                _specs[type] = spec;
            }
            AddItem("/", "", "Container", "system");
        }

        /// <summary>The subscriptions a user holds: path and alert mask.</summary>
        public IDictionary<string, long> SubscriptionsOf(string user)
        {
            lock (_lock)
                return _subscriptions.ContainsKey(user) ? new Dictionary<string, long>(_subscriptions[user]) : new Dictionary<string, long>();
        }

        /// <summary>Answers one serialized request with a serialized response.</summary>
        public string Handle(string requestXml)
        {
            ConnectorResponse response = new ConnectorResponse();
            try
            {
                ConnectorRequest request = _codec.DeserializeRequest(requestXml);
                Dictionary<string, Variant> args = Variant.Deserialize(request.parameters).GetMap();
                lock (_lock)
                {
                    _user = args[CommandObject.CONNECTION_NAME].GetString();
                    Variant value = Execute(request.operation, args);
                    response.value = value == null ? null : value.Serialize();
                }
            }
            catch (Exception e)
            {
                response.exception = e.Message;
            }
            return _codec.Serialize(response);
        }

        private static string Str(Dictionary<string, Variant> a, string key)
        {
            return a.ContainsKey(key) ? a[key].GetString() : null;
        }

        private static bool Flag(Dictionary<string, Variant> a, string key)
        {
            return a.ContainsKey(key) && a[key].GetBoolean();
        }

        private static Variant Map(string key, Variant value)
        {
            return VariantFactory.CreateVariant(new Dictionary<string, Variant> { { key, value } });
        }

        private Variant Execute(string operation, Dictionary<string, Variant> a)
        {
            switch (operation)
            {
                case "getServerVersion": return VariantFactory.CreateVariant(Version);
                case "getWorkspaces": return VariantFactory.CreateVariant(Children("/").Where(i => i.Object.IsContainer()).Select(i => i.Object.Name).ToList());
                case "getModelSpec":
                    ModelSpec spec;
                    if (!_specs.TryGetValue(Str(a, "type"), out spec))
                        throw new Exception("Unknown type: " + Str(a, "type"));
                    return Map("object", VariantFactory.CreateVariant(spec.SerializeToString()));
                case "createModelObject": return Reply(Create(a));
                case "findByPath": return Reply(Find(Str(a, "path")));
                case "findById": return Reply(_items.Values.FirstOrDefault(i => i.Object.ArchiveId == Str(a, "id")));
                case "updateModelObject": return Reply(Update(Sent(a), false));
                case "deleteModelObject": return VariantFactory.CreateVariant(Delete(Find(Str(a, "path"))));
                case "deleteModelObjectById": return VariantFactory.CreateVariant(Delete(_items.Values.FirstOrDefault(i => i.Object.ArchiveId == Str(a, "id"))));
                case "getListing":
                    List<string> types = a["type"].GetStringList();
                    return Map("list", new Variant(VariantDataType.LIST, Children(Str(a, "path")).Where(i => types.Contains(i.Type))
                        .Select(i => new Variant(VariantDataType.HARD_REFERENCE, Reference(i)))));
                case "addToVersionControl": return Reply(ForTree(Existing(Str(a, "path")), Flag(a, "recursive"), AddToVersionControl));
                case "removeFromVersionControl": ForTree(Existing(Str(a, "path")), Flag(a, "recursive"), i => i.Versioned = false); return VariantFactory.CreateVariant(true);
                case "checkout": return Reply(ForTree(Existing(Sent(a).Path), Flag(a, "recursive"), Checkout));
                case "checkin":
                    Item checkedIn = Update(Sent(a), true);
                    return Reply(ForTree(checkedIn, Flag(a, "recursive"), i => Checkin(i, Str(a, "comment"))));
                case "undoCheckout": return Reply(ForTree(Existing(Sent(a).Path), Flag(a, "recursive"), UndoCheckout));
                case "getVersionHistory":
                    Item versioned = Existing(Str(a, "path"));
                    return VariantFactory.CreateVariant(Enumerable.Range(0, versioned.History.Count).ToDictionary(n => (n + 1).ToString(), n => VariantFactory.CreateVariant(versioned.History[n])));
                case "lockObject": return VariantFactory.CreateVariant(ForAll(Existing(Sent(a).Path), Flag(a, "recursive"), Lock));
                case "unlockObject": return VariantFactory.CreateVariant(ForAll(Existing(Sent(a).Path), Flag(a, "recursive"), Unlock));
                case "hasPermission": return VariantFactory.CreateVariant(Allowed(Existing(Str(a, "path")), Str(a, "action")));
                case "getGrantedPermissions":
                    Item target = Existing(Str(a, "path"));
                    return VariantFactory.CreateVariant(Enum.GetNames(typeof(PermissionDataType)).ToDictionary(p => p, p => VariantFactory.CreateVariant(Allowed(target, p))));
                case "findByKeyword": return Results(i => Matches(i, Str(a, "keyword")));
                case "findByQuery": return Results(Query.Deserialize(Str(a, "query")), null);
                case "executeQuery": return Results(null, ModelObject.Deserialize(Str(a, "query")));
                case "getContent": return GetContent(a);
                case "addContent":
                    return Transfers(ContentManifest.Deserialize(Str(a, "manifest")).Entries.Select(e => (Func<string>)(() => Upload(e.Key, e.Value, null))));
                case "sendChanges":
                    return Transfers(new Func<string>[] { () => Upload(Str(a, "file"), Str(a, "path"), a) });
                case "createSendChangesArchive":
                    return Transfers(new[] { Str(a, "file") }.Concat(a["includeFiles"].GetStringList()).Select(f => (Func<string>)(() =>
                        Upload(f, Str(a, "path") + (f == Str(a, "file") ? "" : "/" + Path.GetFileName(f)), null))));
                case "getChanges":
                    Item remote = Existing(Str(a, "path"));
                    bool same = File.ReadAllBytes(Str(a, "file")).SequenceEqual(remote.Content);
                    return VariantFactory.CreateVariant(new Dictionary<string, Variant> {
                        { "modified", VariantFactory.CreateVariant(same ? new List<string>() : new List<string> { remote.Object.Path }) },
                        { "unchanged", VariantFactory.CreateVariant(same ? new List<string> { remote.Object.Path } : new List<string>()) } });
                case "updateSubscriptions":
                    _subscriptions[_user] = a["alerts"].GetMap().ToDictionary(kv => kv.Key, kv => kv.Value.GetLong());
                    return VariantFactory.CreateVariant(true);
                default:
                    throw new Exception("Unknown operation: " + operation);
            }
        }

        // ---- the store ----

        private static string ParentOf(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash <= 0 ? "/" : path.Substring(0, slash);
        }

        private static string Join(string parent, string name)
        {
            return parent == "/" ? "/" + name : parent + "/" + name;
        }

        private Item Find(string path)
        {
            Item item;
            return path != null && _items.TryGetValue(path, out item) ? item : null;
        }

        private Item Existing(string path)
        {
            Item item = Find(path);
            if (item == null)
                throw new Exception("No object at " + path);
            return item;
        }

        private IEnumerable<Item> Children(string path)
        {
            return _items.Values.Where(i => i.Object.Path != "/" && ParentOf(i.Object.Path) == path).OrderBy(i => i.Object.Name, StringComparer.Ordinal);
        }

        private IEnumerable<Item> Tree(Item root)
        {
            return _items.Values.Where(i => i == root || i.Object.Path.StartsWith(root.Object.Path == "/" ? "/" : root.Object.Path + "/")).ToList();
        }

        private Item AddItem(string path, string name, string type, string user)
        {
            ModelObject o = new ModelObject();
            o.ArchiveId = Guid.NewGuid().ToString("N");
            o.Name = name;
            o.Path = path;
            o.SetFile(type == "File");
            o.SetContainer(type == "Container");
            o.Typename = type;
            Item item = new Item { Object = o, Type = type, Created = DateTime.Now, Creator = user };
            item.Modified = item.Created;
            item.ModifiedBy = user;
            _items[path] = item;
            return item;
        }

        private Item Create(Dictionary<string, Variant> a)
        {
            ModelObject sent = a.ContainsKey("object") ? Sent(a) : null;
            string path = sent != null ? sent.Path : Str(a, "path");
            string type = sent != null ? (sent.IsFile() ? "File" : "Container") : Str(a, "type");
            if (!_specs.ContainsKey(type))
                throw new Exception("Unknown type: " + type);
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (!ModelSpec.IsValidItemName(name, false))
                throw new Exception("Invalid name: " + name);
            if (Find(path) != null)
                throw new Exception("An object exists at " + path);
            Item parent = Existing(ParentOf(path));
            if (!parent.Object.IsContainer())
                throw new Exception(parent.Object.Path + " is not a container");
            if (!Allowed(parent, "create"))
                throw new Exception(_user + " may not create in " + parent.Object.Path);
            Item item = AddItem(path, name, type, _user);
            if (sent != null)
                CopyUserProperties(sent, item.Object);
            return item;
        }

        /// <summary>The object an operation sends; it must exist.</summary>
        private static ModelObject Sent(Dictionary<string, Variant> a)
        {
            return ModelObject.Deserialize(a["object"].GetString());
        }

        /// <summary>Copies what a client may change: dynamic and user properties, and permissions.</summary>
        private static void CopyUserProperties(ModelObject from, ModelObject to)
        {
            to.DynamicProperties = new Dictionary<string, string>(from.DynamicProperties);
            foreach (KeyValuePair<string, Variant> p in from.Properties)
            {
                if (!p.Key.StartsWith("__") || p.Key.StartsWith("__permission_"))
                    to.Properties[p.Key] = p.Value;
            }
            foreach (string removed in to.Properties.Keys.Where(k => !from.Properties.ContainsKey(k) && !k.StartsWith("__")).ToList())
                to.Properties.Remove(removed);
        }

        private Item Update(ModelObject sent, bool forCheckin)
        {
            Item item = Existing(sent.Path);
            if (!Allowed(item, "modify"))
                throw new Exception(_user + " may not modify " + item.Object.Path);
            if (item.Owner != "" && item.Owner != _user && !Admins.Contains(_user))
                throw new Exception(item.Object.Path + " is " + (item.Locked ? "locked" : "checked out") + " by " + item.Owner);
            if (item.Versioned && !forCheckin && item.Owner == "")
                throw new Exception(item.Object.Path + " is under version control: check it out first");
            CopyUserProperties(sent, item.Object);
            item.Modified = DateTime.Now;
            item.ModifiedBy = _user;
            return item;
        }

        private bool Delete(Item item)
        {
            if (item == null || item.Object.Path == "/" || !Allowed(item, "delete"))
                return false;
            foreach (Item i in Tree(item))
                _items.Remove(i.Object.Path);
            return true;
        }

        private Item ForTree(Item root, bool recursive, Action<Item> action)
        {
            foreach (Item i in recursive ? Tree(root) : new[] { root })
                action(i);
            return root;
        }

        private bool ForAll(Item root, bool recursive, Func<Item, bool> action)
        {
            return (recursive ? Tree(root) : new[] { root }).Select(action).ToList().All(ok => ok);
        }

        // ---- versions and locks ----

        private void AddToVersionControl(Item item)
        {
            if (item.Versioned)
                return;
            item.Versioned = true;
            Record(item, "Added to version control");
        }

        private void Record(Item item, string comment)
        {
            item.Snapshots.Add(new Dictionary<string, Variant>(item.Object.Properties));
            item.History.Add(new Dictionary<string, Variant> {
                { "comment", VariantFactory.CreateVariant(comment ?? "") },
                { "date", new Variant(VariantDataType.DATE, DateTime.Now) },
                { "user", VariantFactory.CreateVariant(_user) } });
        }

        private void Checkout(Item item)
        {
            if (!item.Versioned)
                throw new Exception(item.Object.Path + " is not under version control");
            if (item.Owner != "" && item.Owner != _user)
                throw new Exception(item.Object.Path + " is checked out by " + item.Owner);
            item.Owner = _user;
        }

        private void Checkin(Item item, string comment)
        {
            if (!item.Versioned || item.Owner != _user)
                throw new Exception(item.Object.Path + " is not checked out by " + _user);
            item.Owner = "";
            Record(item, comment);
        }

        private void UndoCheckout(Item item)
        {
            if (item.Owner != _user && !Admins.Contains(_user))
                throw new Exception(item.Object.Path + " is not checked out by " + _user);
            item.Owner = "";
            item.Object.Properties = new Dictionary<string, Variant>(item.Snapshots.Last());
        }

        private bool Lock(Item item)
        {
            if (item.Owner != "" && item.Owner != _user)
                return false;
            item.Locked = true;
            item.Owner = _user;
            return true;
        }

        private bool Unlock(Item item)
        {
            if (!item.Locked || (item.Owner != _user && !Admins.Contains(_user)))
                return false;
            item.Locked = false;
            item.Owner = "";
            return true;
        }

        // ---- permissions ----

        /// <summary>
        /// An action is allowed when the object and each of its containers either do not restrict it or grant it to the
        /// user; administrators may do everything.
        /// </summary>
        private bool Allowed(Item item, string action)
        {
            if (Admins.Contains(_user))
                return true;
            for (string path = item.Object.Path; ; path = ParentOf(path))
            {
                Item i = Find(path);
                Variant granted;
                if (i != null && i.Object.Properties.TryGetValue("__permission_" + action + "__", out granted) && !granted.GetStringList().Contains(_user))
                    return false;
                if (path == "/")
                    return true;
            }
        }

        // ---- replies ----

        private Reference Reference(Item i)
        {
            ModelObject o = Answer(i);
            return com.melmedex.ingress.connector.model.Reference.CreateReference(com.melmedex.ingress.connector.model.Reference.CreateReferenceData(o));
        }

        private Variant Reply(Item item)
        {
            return item == null ? null : Map("object", VariantFactory.CreateVariant(Serialize(item)));
        }

        /// <summary>The object as the server hands it out: with its spec, children and the properties the server keeps.</summary>
        private ModelObject Answer(Item item)
        {
            ModelObject o = ModelObject.Deserialize(item.Object.Serialize());
            Dictionary<string, Variant> p = o.Properties;
            p["creationTime"] = new Variant(VariantDataType.DATE, item.Created);
            p["creator"] = VariantFactory.CreateVariant(item.Creator);
            p["modificationTime"] = new Variant(VariantDataType.DATE, item.Modified);
            p["modifiedBy"] = VariantFactory.CreateVariant(item.ModifiedBy);
            p["checkinPolicy"] = VariantFactory.CreateVariant(item.Locked ? "lockingEnabled" : item.Versioned ? "versioned" : "checkinDisabled");
            p["checkedOutBy"] = VariantFactory.CreateVariant(item.Owner);
            p["statusFlags"] = VariantFactory.CreateVariant(new[] { item.Versioned ? "versioned" : null, item.Locked ? "locked" : null, item.Owner != "" && !item.Locked ? "checkedOut" : null }.Where(f => f != null).ToList());
            p["__allowed_actions__"] = VariantFactory.CreateVariant(Enum.GetNames(typeof(PermissionDataType)).Where(a => Allowed(item, a)).ToList());
            p["__isInternal__"] = VariantFactory.CreateVariant(false);
            p["perishable"] = VariantFactory.CreateVariant(p.ContainsKey("perishable") && p["perishable"].GetBoolean());
            p["lifecycleStage"] = VariantFactory.CreateVariant("");
            if (item.Versioned)
            {
                p["__vm-voi__"] = VariantFactory.CreateVariant(item.Object.ArchiveId);
                p["__vm-modifiedFromBaseline__"] = VariantFactory.CreateVariant(item.Owner != "" && !item.Locked);
            }
            p["expirationDate"] = p.ContainsKey("expirationDate") ? p["expirationDate"] : new Variant(VariantDataType.DATE, DateTime.MaxValue);
            p["updateExpirationOnMod"] = VariantFactory.CreateVariant(p.ContainsKey("updateExpirationOnMod") && p["updateExpirationOnMod"].GetBoolean());
            if (item.Object.Path != "/")
                o.Parent = com.melmedex.ingress.connector.model.Reference.CreateReference(com.melmedex.ingress.connector.model.Reference.CreateReferenceData(Find(ParentOf(item.Object.Path)).Object));
            o.Spec = _specs[item.Type];
            o.Children = Children(item.Object.Path).ToDictionary(c => c.Object.Name, c => c.Object);
            return o;
        }

        private string Serialize(Item item)
        {
            ModelObjectData data = ModelObject.CreateSerializable(Answer(item));
            string ext = Path.GetExtension(item.Object.Name).TrimStart('.').ToLowerInvariant();
            data.comparisonFormats = item.Object.IsFile() ? new[] { "binary", ext == "" ? "data" : ext } : new string[0];
            return com.melmedex.ingress.connector.utils.Utils.ToXml(new System.Xml.Serialization.XmlSerializer(typeof(ModelObjectData)), data);
        }

        // ---- search ----

        private bool Matches(Item i, string keyword)
        {
            string k = keyword.ToLowerInvariant();
            return i.Object.Name.ToLowerInvariant().Contains(k)
                || i.Object.Properties.Values.Any(v => v != null && v.Type == VariantDataType.STRING && (v.GetString() ?? "").ToLowerInvariant().Contains(k));
        }

        private Variant Results(Func<Item, bool> match)
        {
            return VariantFactory.CreateVariant(SearchResult.Serialize(_items.Values.Where(i => i.Object.Path != "/" && Allowed(i, "access") && match(i))
                .Select(i => new SearchResult { Path = i.Object.Path, ArchiveId = i.Object.ArchiveId, Name = i.Object.Name, TypeName = i.Type })));
        }

        /// <summary>By query terms, or by example: every property the example object has must be equal.</summary>
        private Variant Results(Query query, ModelObject example)
        {
            return Results(i =>
            {
                ModelObject o = Answer(i);
                if (example != null)
                    return example.Properties.All(p => { Variant v = Value(o, p.Key); return v != null && v.Equals(p.Value); });
                Func<Query.Term, bool> holds = t => Holds(Value(o, t.Property), t.Condition, t.Value);
                return query.Match == QueryMatch.ALL ? query.Terms.All(holds) : query.Terms.Any(holds);
            });
        }

        private static Variant Value(ModelObject o, string property)
        {
            if (property == "name")
                return VariantFactory.CreateVariant(o.Name);
            if (property == "type")
                return VariantFactory.CreateVariant(o.GetTypeName());
            Variant v;
            return o.Properties.TryGetValue(property, out v) ? v : null;
        }

        private static bool Holds(Variant actual, Condition condition, Variant expected)
        {
            if (actual == null)
                return condition == Condition.NOT_EQUAL || condition == Condition.LIST_DOESNT_CONTAIN;
            switch (condition)
            {
                case Condition.EQUAL: return actual.Equals(expected);
                case Condition.NOT_EQUAL: return !actual.Equals(expected);
                case Condition.CONTAINS: return (actual.ToString() ?? "").Contains(expected.ToString());
                case Condition.LIKE: return System.Text.RegularExpressions.Regex.IsMatch(actual.ToString() ?? "", "^" + System.Text.RegularExpressions.Regex.Escape(expected.ToString()).Replace("%", ".*").Replace("_", ".") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                case Condition.LIST_CONTAINS: return actual.IsMultivalued() && actual.GetList().Contains(expected);
                case Condition.LIST_DOESNT_CONTAIN: return !actual.IsMultivalued() || !actual.GetList().Contains(expected);
                default:
                    int order = Compare(actual, expected);
                    return condition == Condition.GREATER_THAN ? order > 0 : condition == Condition.LESS_THAN ? order < 0
                        : condition == Condition.GREATER_OR_EQUAL ? order >= 0 : order <= 0;
            }
        }

        private static int Compare(Variant a, Variant b)
        {
            if (a.Type == VariantDataType.DATE)
                return a.GetDate().CompareTo(b.GetDate());
            if (a.Type == VariantDataType.LONG || a.Type == VariantDataType.DOUBLE)
                return Convert.ToDouble(a.Value).CompareTo(Convert.ToDouble(b.Value));
            return string.CompareOrdinal(a.ToString(), b.ToString());
        }

        // ---- content ----

        private Variant Transfers(IEnumerable<Func<string>> transfers)
        {
            List<string> done = new List<string>(), failed = new List<string>();
            foreach (Func<string> transfer in transfers)
            {
                try
                {
                    done.Add(transfer());
                }
                catch (Exception e)
                {
                    failed.Add(e.Message);
                }
            }
            return VariantFactory.CreateVariant(new Dictionary<string, Variant> {
                { "completed_xfers", VariantFactory.CreateVariant(done) }, { "failed_xfers", VariantFactory.CreateVariant(failed) } });
        }

        /// <summary>Stores a local file's content at a path (made a File if missing), checking it in if asked.</summary>
        private string Upload(string localFile, string path, Dictionary<string, Variant> a)
        {
            Item item = Find(path) ?? Create(new Dictionary<string, Variant> { { "path", VariantFactory.CreateVariant(path) }, { "type", VariantFactory.CreateVariant("File") } });
            if (!item.Object.IsFile())
                throw new Exception(path + " is not a file");
            if (item.Versioned && item.Owner != _user)
                throw new Exception(path + " is not checked out by " + _user);
            if (!Allowed(item, "modify"))
                throw new Exception(_user + " may not modify " + path);
            item.Content = File.ReadAllBytes(localFile);
            item.Modified = DateTime.Now;
            item.ModifiedBy = _user;
            if (a != null && Flag(a, "checkin"))
                Checkin(item, Str(a, "comment"));
            if (a != null && Flag(a, "checkout"))
                Checkout(item);
            return path;
        }

        private Variant GetContent(Dictionary<string, Variant> a)
        {
            string destination = Str(a, "destination");
            if (!Directory.Exists(destination))
                throw new Exception("Destination folder does not exist: " + destination);
            return Transfers(a["object_paths"].GetStringList().Select(path => (Func<string>)(() =>
            {
                Item item = Existing(path);
                if (!Allowed(item, "download"))
                    throw new Exception(_user + " may not download " + path);
                string target = Path.Combine(destination, item.Object.Name);
                if (File.Exists(target) && !Flag(a, "overwrite"))
                    throw new Exception(target + " exists");
                File.WriteAllBytes(target, item.Content);
                if (Flag(a, "lock"))
                    Lock(item);
                return target;
            })));
        }
    }
}
