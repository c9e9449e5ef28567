/*
 * Exposes a remote content repository as typed C# calls, where every public method packs its
 * arguments into a string-keyed map of Variants under the connection name and sends it through one
 * shared dispatcher to a fixed server-side controller. ExecuteOperation serializes a
 * ConnectorRequest, runs it on the cached connector, hands the response to the connector's
 * exception check and decodes the returned value back into a Variant, or null when the server sent
 * none. Callers then unpack that Variant as a map, string, boolean or list and turn it into model
 * objects, search results, permission maps, listings or version histories. Model objects rebuilt
 * from a response get this instance as their Repository, so later calls on them go back to the
 * same connection. Methods differ in how they treat a null response: many return an empty
 * collection, null or the caller's own object, while the rest read the response directly.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using com.melmedex.ingress.connector.model;
using com.melmedex.ingress.connector.model.spec;
using com.melmedex.ingress.connector.search;
using com.melmedex.ingress.connector.schema;

namespace com.melmedex.ingress.connector
{
    /// <summary>
    /// Each instance is bound to one ConnectionInfo at construction, and every request it sends
    /// carries that connection's name so the server can tell which connection the call is for.
    /// </summary>
    public class Repository : CommandObject
    {
        /// <summary>
        /// Alert values are bit flags combined with bitwise OR into the per-path masks passed to
        /// UpdateSubscriptions; zero sets no bit at all.
        /// </summary>
        public const int ALERT_TERMINATE = 0;

        public const int ALERT_CHILD_ADDED = 1;

        public const int ALERT_CHILD_REMOVED = 2;

        public const int ALERT_PROPERTY_CHANGED = 4;

        public const int ALERT_CHECKIN_CHECKOUT = 8;

        public const int ALERT_LIFECYCLE_CHANGED = 16;

        public const int ALERT_DOWNLOAD = 32;

        /// <summary>
        /// Equals the OR of every flag above: 1+2+4+8+16+32 = 63, so it selects all six alert kinds
        /// at once.
        /// </summary>
        public const int ALERT_ALL = 63;

        /// <summary>
        /// The public string constants from here on are keys in the request and response maps, not
        /// operation names.
        /// </summary>
        public const string ACTION = "action";

        public const string ALERTS = "alerts";

        /// <summary>
        /// Holds the same key text as COMMENT, so a checkin comment and a general comment land on
        /// the same map entry.
        /// </summary>
        public const string CHECKIN_COMMENT = "comment";

        public const string CHECKIN_DATE = "date";

        public const string CHECKIN_USER = "user";

        public const string COMMENT = "comment";

        public const string COMPLETED_XFERS = "completed_xfers";

        public const string DESTINATION = "destination";

        public const string FAILED_XFERS = "failed_xfers";

        /// <summary>
        /// Key for the local copy's path in the change-sync requests; GetChanges,
        /// CreateSendChangesArchive and SendChanges send the remote path under PATH.
        /// </summary>
        protected const string FILE = "file";

        public const string INCLUDE_FILES = "includeFiles";

        public const string KEYWORD = "keyword";

        public const string LIST = "list";

        public const string LOCK = "lock";

        public const string MANIFEST = "manifest";

        public const string OBJECT = "object";

        public const string OBJECT_ID = "id";

        public const string OBJECT_PATHS = "object_paths";

        public const string OVERWRITE = "overwrite";

        public const string PATH = "path";

        public const string QUERY = "query";

        public const string RECURSIVE = "recursive";

        public const string TYPE = "type";

        /// <summary>
        /// Every request produced by ExecuteOperation names this controller; only the operation
        /// string varies between calls.
        /// </summary>
        protected const string CONTROLLER_NAME = "com.melmedex.ingress.connector.repository.RepositoryController";

        /// <summary>
        /// Operation names from here down are sent as the request's operation field. CHECKIN and
        /// CHECKOUT also serve as flag keys inside SendChanges.
        /// </summary>
        protected const string ADD_CONTENT = "addContent";

        protected const string ADD_TO_VERSION_CONTROL = "addToVersionControl";

        protected const string CHECKIN = "checkin";

        protected const string CHECKOUT = "checkout";

        protected const string UNDO_CHECKOUT = "undoCheckout";

        protected const string CREATE_MODEL_OBJECT = "createModelObject";

        protected const string CREATE_SEND_CHANGES_ARCHIVE = "createSendChangesArchive";

        protected const string DELETE_MODEL_OBJECT = "deleteModelObject";

        protected const string DELETE_MODEL_OBJECT_BY_ID = "deleteModelObjectById";

        protected const string EXECUTE_QUERY = "executeQuery";

        protected const string FIND_BY_ID = "findById";

        protected const string FIND_BY_KEYWORD = "findByKeyword";

        protected const string FIND_BY_PATH = "findByPath";

        protected const string FIND_BY_QUERY = "findByQuery";

        protected const string GET_CHANGES = "getChanges";

        protected const string GET_CONTENT = "getContent";

        protected const string GET_GRANTED_PERMISSIONS = "getGrantedPermissions";

        protected const string GET_LISTING = "getListing";

        protected const string GET_MODEL_SPEC = "getModelSpec";

        protected const string GET_SERVER_VERSION = "getServerVersion";

        protected const string GET_VERSION_HISTORY = "getVersionHistory";

        protected const string GET_WORKSPACES = "getWorkspaces";

        protected const string HAS_PERMISSION = "hasPermission";

        protected const string LOCK_OBJECT = "lockObject";

        protected const string REMOVE_FROM_VERSION_CONTROL = "removeFromVersionControl";

        protected const string SEND_CHANGES = "sendChanges";

        protected const string UNLOCK_OBJECT = "unlockObject";

        protected const string UPDATE_MODEL_OBJECT = "updateModelObject";

        protected const string UPDATE_SUBSCRIPTIONS = "updateSubscriptions";

        /// <summary>
        /// Backs AdminUser; nothing in this class reads or writes it, so it keeps whatever callers
        /// assign.
        /// </summary>
        bool adminUser;

        public bool AdminUser
        {
            get { return adminUser; }
            set { adminUser = value; }
        }
        /// <summary>
        /// Backs CurrentUser; like AdminUser, this class itself neither reads nor writes it.
        /// </summary>
        string currentUser;

        public string CurrentUser
        {
            get { return currentUser; }
            set { currentUser = value; }
        }
        /// <summary>
        /// Supplies the connection name that is added to every request map.
        /// </summary>
        protected ConnectionInfo connection;

        /// <summary>
        /// Taken from the connection once in the constructor; ExecuteOperation uses it for
        /// serializing, executing, deserializing and exception checking.
        /// </summary>
        protected CSConnector connector;

        /// <summary>
        /// Caches connection.Connector here, so a connector later swapped on the ConnectionInfo is
        /// not picked up by this instance.
        /// </summary>
        public Repository(ConnectionInfo connection)
        {
            this.connection = connection;
            this.connector = connection.Connector;
        }


        /// <summary>
        /// Sends the serialized manifest and returns the reply map with each value unpacked into a
        /// list of strings; a null response yields an empty dictionary.
        /// </summary>
        public Dictionary<string, List<string>> AddContent(ContentManifest manifest)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            // The manifest travels as a single serialized string inside the map, not as nested
            // Variants.
            dict[MANIFEST] = VariantFactory.CreateVariant(manifest.Serialize());

            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(ADD_CONTENT, args);
            Dictionary<string, List<string>> retval = new Dictionary<string, List<string>>();
            // Every key the server returns is copied over. Add would throw on a repeated key, but
            // the keys come from a dictionary, so each one is unique.
            if (response != null)
            {
                Dictionary<string, Variant> map = response.GetMap();
                foreach (string key in map.Keys)
                {
                    retval.Add(key, map[key].GetStringList());
                }
            }
            return retval;
        }



        /// <summary>
        /// Identifies the object by path only. On a reply it returns a new object rebuilt from the
        /// server's OBJECT entry; otherwise it returns the caller's instance untouched.
        /// </summary>
        public ModelObject AddToVersionControl(ModelObject obj, bool recursive)
        {
            Dictionary<string, Variant> dict = new System.Collections.Generic.Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(obj.Path);
            dict[RECURSIVE] = VariantFactory.CreateVariant(recursive);

            Variant args = VariantFactory.CreateVariant(dict);
            Variant response = this.ExecuteOperation(ADD_TO_VERSION_CONTROL, args);

            // Without a response there is nothing to rebuild from, so the unchanged input object
            // is returned instead of null.
            if (response != null)
            {
                dict = response.GetMap();
                obj = ModelObject.Deserialize(dict[OBJECT].GetString());
                // Binds the rebuilt object to this repository so later calls made through it use
                // the same connection.
                obj.Repository = this;
            }
            return obj;
        }

        /// <summary>
        /// Unlike AddToVersionControl, sends the whole serialized object plus the comment. It
        /// returns the server's updated copy, or the original object when the response is null.
        /// </summary>
        public ModelObject Checkin(ModelObject obj, string comment, bool recursive)
        {
            Dictionary<string, Variant> dict = new System.Collections.Generic.Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[OBJECT] = VariantFactory.CreateVariant(obj.Serialize());
            dict[COMMENT] = VariantFactory.CreateVariant(comment);
            dict[RECURSIVE] = VariantFactory.CreateVariant(recursive);

            Variant args = VariantFactory.CreateVariant(dict);
            Variant response = this.ExecuteOperation(CHECKIN, args);

            if (response != null)
            {
                dict = response.GetMap();
                obj = ModelObject.Deserialize(dict[OBJECT].GetString());
                obj.Repository = this;
            }
            return obj;
        }

        /// <summary>
        /// Same round trip as Checkin without a comment: the serialized object and recursive flag
        /// go out, and the server's copy replaces the argument when one comes back.
        /// </summary>
        public ModelObject Checkout(ModelObject obj, bool recursive)
        {
            Dictionary<string, Variant> dict = new System.Collections.Generic.Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[OBJECT] = VariantFactory.CreateVariant(obj.Serialize());
            dict[RECURSIVE] = VariantFactory.CreateVariant(recursive);

            Variant args = VariantFactory.CreateVariant(dict);
            Variant response = this.ExecuteOperation(CHECKOUT, args);

            if (response != null)
            {
                dict = response.GetMap();
                obj = ModelObject.Deserialize(dict[OBJECT].GetString());
                obj.Repository = this;
            }
            return obj;
        }

        /// <summary>
        /// Reverses a checkout with the same request shape as Checkout; a null response leaves the
        /// caller with its own unchanged object.
        /// </summary>
        public ModelObject UndoCheckout(ModelObject obj, bool recursive)
        {
            Dictionary<string, Variant> dict = new System.Collections.Generic.Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[OBJECT] = VariantFactory.CreateVariant(obj.Serialize());
            dict[RECURSIVE] = VariantFactory.CreateVariant(recursive);

            Variant args = VariantFactory.CreateVariant(dict);
            Variant response = this.ExecuteOperation(UNDO_CHECKOUT, args);

            if (response != null)
            {
                dict = response.GetMap();
                obj = ModelObject.Deserialize(dict[OBJECT].GetString());
                obj.Repository = this;
            }
            return obj;
        }

        /// <summary>
        /// Creates from a fully built object. Unlike the checkin family, it returns null rather
        /// than the argument when no response value arrives.
        /// </summary>
        public ModelObject CreateModelObject(ModelObject toCreate)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[OBJECT] = VariantFactory.CreateVariant(toCreate.Serialize());
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(CREATE_MODEL_OBJECT, args);

            // Starts as null so the method reports "nothing created" when the server sends no
            // value.
            ModelObject retval = null;
            if (response != null)
            {
                dict = response.GetMap();
                retval = ModelObject.Deserialize(dict[OBJECT].GetString());
                retval.Repository = this;
            }
            return retval;
        }

        /// <summary>
        /// Second form of the same operation: it sends only a path and a type name under PATH and
        /// TYPE, and the server builds the object.
        /// </summary>
        public ModelObject CreateModelObject(string path, string type)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(path);
            dict[TYPE] = VariantFactory.CreateVariant(type);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(CREATE_MODEL_OBJECT, args);

            ModelObject retval = null;
            if (response != null)
            {
                dict = response.GetMap();
                retval = ModelObject.Deserialize(dict[OBJECT].GetString());
                retval.Repository = this;
            }
            return retval;
        }

        /// <summary>
        /// Deletes by the object's Path, so the call is the same as passing that path directly.
        /// </summary>
        public bool DeleteModelObject(ModelObject toDelete)
        {
            return this.DeleteModelObject(toDelete.Path);
        }

        /// <summary>
        /// Sends the path and returns the server's boolean result read straight from the response.
        /// </summary>
        public bool DeleteModelObject(string path)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            VariantFactory factory = connector.VariantFactory;
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(path);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(DELETE_MODEL_OBJECT, args);

            // Convert the result to boolean
            return response.GetBoolean();
        }

        /// <summary>
        /// Same as the path-based delete, but the object is named by its id under the OBJECT_ID key
        /// and sent with a different operation.
        /// </summary>
        public bool DeleteModelObjectById(string id)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[OBJECT_ID] = VariantFactory.CreateVariant(id);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(DELETE_MODEL_OBJECT_BY_ID, args);

            // Convert the result to boolean
            return response.GetBoolean();
        }

        /// <summary>
        /// Returns the object whose id matches, bound to this repository, or null when the server
        /// returns no value.
        /// </summary>
        public ModelObject FindById(string id)
        {
            Dictionary<string, Variant> dict = new System.Collections.Generic.Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[OBJECT_ID] = VariantFactory.CreateVariant(id);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(FIND_BY_ID, args);

            ModelObject found = null;
            if (response != null)
            {
                dict = response.GetMap();
                found = ModelObject.Deserialize(dict[OBJECT].GetString());
                found.Repository = this;
            }
            return found;
        }

        /// <summary>
        /// The server returns the search hits as one serialized string, which
        /// SearchResult.Deserialize turns into a set; a null response gives an empty set.
        /// </summary>
        public HashSet<SearchResult> FindByKeyword(string keyword)
        {
            Dictionary<string, Variant> dict = new System.Collections.Generic.Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[KEYWORD] = VariantFactory.CreateVariant(keyword);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(FIND_BY_KEYWORD, args);
            HashSet<SearchResult> retval = new HashSet<SearchResult>();
            if (response != null)
            {
                // Replaces the empty set made above, so the returned set is whatever the
                // deserializer builds.
                retval = SearchResult.Deserialize(response.GetString());
            }
            return retval;
        }

        /// <summary>
        /// Path-based lookup with the same null-means-not-found behaviour as FindById.
        /// </summary>
        public ModelObject FindByPath(string path)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(path);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(FIND_BY_PATH, args);

            ModelObject found = null;
            if (response != null)
            {
                dict = response.GetMap();
                found = ModelObject.Deserialize(dict[OBJECT].GetString());
                found.Repository = this;
            }
            return found;
        }

        /// <summary>
        /// Takes the query as a serialized ModelObject and uses the executeQuery operation;
        /// FindByQuery below takes a Query type and uses a different operation with the same reply
        /// handling.
        /// </summary>
        public HashSet<SearchResult> ExecuteQuery(ModelObject query)
        {
            Dictionary<string, Variant> dict = new System.Collections.Generic.Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[QUERY] = VariantFactory.CreateVariant(query.Serialize());
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(EXECUTE_QUERY, args);
            HashSet<SearchResult> retval = new HashSet<SearchResult>();
            if (response != null)
            {
                retval = SearchResult.Deserialize(response.GetString());
            }
            return retval;
        }

        /// <summary>
        /// Sends the serialized Query under the same QUERY key as ExecuteQuery, but under
        /// findByQuery; results decode the same way.
        /// </summary>
        public HashSet<SearchResult> FindByQuery(Query query)
        {
            Dictionary<string, Variant> dict = new System.Collections.Generic.Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[QUERY] = VariantFactory.CreateVariant(query.Serialize());
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(FIND_BY_QUERY, args);
            HashSet<SearchResult> retval = new HashSet<SearchResult>();
            if (response != null)
            {
                retval = SearchResult.Deserialize(response.GetString());
            }
            return retval;
        }

        /// <summary>
        /// Compares a local copy with a remote path and returns the server's reply map, with each
        /// value read as a list of strings.
        /// </summary>
        public Dictionary<string, List<string>> GetChanges(string localCopy, string remoteCopy)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            // The local copy goes under FILE and the remote one under PATH; swapping the arguments
            // would swap the roles on the server.
            dict[FILE] = VariantFactory.CreateVariant(localCopy);
            dict[PATH] = VariantFactory.CreateVariant(remoteCopy);

            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(GET_CHANGES, args);
            Dictionary<string, List<string>> retval = new Dictionary<string, List<string>>();
            if (response != null)
            {
                Dictionary<string, Variant> map = response.GetMap();
                foreach (string key in map.Keys)
                {
                    retval.Add(key, map[key].GetStringList());
                }
            }
            return retval;
        }

        /// <summary>
        /// Uses an empty include list, so the request still carries an INCLUDE_FILES entry, just
        /// with no items in it.
        /// </summary>
        public void CreateSendChangesArchive(string localCopy, string remoteCopy)
        {
            CreateSendChangesArchive(localCopy, new List<string>(), remoteCopy);
        }

        /// <summary>
        /// Asks the server to build a change archive for the local and remote pair. Nothing comes
        /// back to the caller, but the connector's exception check still runs inside
        /// ExecuteOperation.
        /// </summary>
        public void CreateSendChangesArchive(string localCopy, List<string> includeFiles, string remoteCopy)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant
            >();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[FILE] = VariantFactory.CreateVariant(localCopy);
            dict[INCLUDE_FILES] = VariantFactory.CreateVariant(includeFiles);
            dict[PATH] = VariantFactory.CreateVariant(remoteCopy);

            Variant args = VariantFactory.CreateVariant(dict);

            // The response is kept in a local variable and never read.
            Variant response = this.ExecuteOperation(CREATE_SEND_CHANGES_ARCHIVE, args);
        }

        /// <summary>
        /// Shortest form: sends changes without checkin or checkout, passing an empty comment that
        /// is never transmitted because checkin is false.
        /// </summary>
        public Dictionary<string, List<string>> SendChanges(string localCopy, string remoteCopy)
        {
            return SendChanges(localCopy, remoteCopy, false, "");
        }

        /// <summary>
        /// Keeps checkout off and forwards the rest to the full overload.
        /// </summary>
        public Dictionary<string, List<string>> SendChanges(string localCopy, string remoteCopy, bool checkin, string comment)
        {
            return SendChanges(localCopy, remoteCopy, checkin, comment, false);
        }

        /// <summary>
        /// The checkin and checkout flags only add map entries when true, so a false flag is sent
        /// as a missing key, not as false.
        /// </summary>
        public Dictionary<string, List<string>> SendChanges(string localCopy, string remoteCopy, bool checkin, string comment, bool checkout)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant
            >();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[FILE] = VariantFactory.CreateVariant(localCopy);
            dict[PATH] = VariantFactory.CreateVariant(remoteCopy);
            // The comment is sent only with a checkin; with checkin false, any comment passed in
            // is dropped.
            if (checkin)
            {
                dict[CHECKIN] = VariantFactory.CreateVariant(true);
                dict[COMMENT] = VariantFactory.CreateVariant(comment);
            }
            // Reuses the CHECKOUT operation name as a flag key in this map; it has no effect on
            // which operation is called.
            if (checkout)
            {
                dict[CHECKOUT] = VariantFactory.CreateVariant(true);
            }

            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(SEND_CHANGES, args);
            Dictionary<string, List<string>> retval = new Dictionary<string, List<string>>();
            if (response != null)
            {
                Dictionary<string, Variant> map = response.GetMap();
                foreach (string key in map.Keys)
                {
                    retval.Add(key, map[key].GetStringList());
                }
            }
            return retval;
        }

        /// <summary>
        /// Downloads the listed remote objects into a local folder, sending the folder's full path
        /// along with the overwrite and lock options, and returns the server's reply map of string
        /// lists.
        /// </summary>
        public Dictionary<string, List<string>> GetContent(List<string> objectPaths, FileSystemInfo destinationDir, bool overwrite, bool lockObjects)
        {
            // Tests the Directory attribute bit, so the request is only built when the target is
            // recorded as a directory.
            if ((destinationDir.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
            {
                Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
                dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
                dict[OBJECT_PATHS] = VariantFactory.CreateVariant(objectPaths);
                dict[DESTINATION] = VariantFactory.CreateVariant(destinationDir.FullName);
                dict[OVERWRITE] = VariantFactory.CreateVariant(overwrite);
                dict[LOCK] = VariantFactory.CreateVariant(lockObjects);
                Variant args = VariantFactory.CreateVariant(dict);

                Variant response = this.ExecuteOperation(GET_CONTENT, args);
                Dictionary<string, List<string>> retval = new Dictionary<string, List<string>>();
                if (response != null)
                {
                    Dictionary<string, Variant> map = response.GetMap();
                    foreach (string key in map.Keys)
                    {
                        retval.Add(key, map[key].GetStringList());
                    }
                }
                return retval;
            }
            else
            {
                // Any target without the Directory bit, such as a plain file, fails here before
                // any request is sent.
                throw new CSConnectorException("Destination is not a directory: " + destinationDir.FullName);
            }
        }

        /// <summary>
        /// Returns a map from permission key to granted or not, as reported by the server for that
        /// path; a null response gives an empty map.
        /// </summary>
        public Dictionary<string, bool> GetGrantedPermissions(string path)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(path);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(GET_GRANTED_PERMISSIONS, args);

            Dictionary<string, bool> retval = new Dictionary<string, bool>();
            if (response != null)
            {
                Dictionary<string, Variant> map = response.GetMap();
                foreach (string key in map.Keys)
                {
                    // Uses the indexer instead of Add, so a repeated key would overwrite the
                    // earlier value rather than throw.
                    retval[key] = map[key].GetBoolean();
                }
            }
            return retval;
        }

        /// <summary>
        /// Costs three server round trips: two GetModelSpec calls for the File and Container types,
        /// then the listing request limited to those types.
        /// </summary>
        public List<Reference> GetListing(string path)
        {
            List<ModelSpec> allowedTypes = new List<ModelSpec>();
            // The order here sets the order of type names in the TYPE list: File first, then
            // Container.
            allowedTypes.Add(this.GetModelSpec("File"));
            allowedTypes.Add(this.GetModelSpec("Container"));
            return this.GetListing(path, allowedTypes);

        }

        /// <summary>
        /// Fetches the type description for the given name; the spec comes back as a serialized
        /// string under OBJECT, and a null response gives null.
        /// </summary>
        public ModelSpec GetModelSpec(string typename)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[TYPE] = VariantFactory.CreateVariant(typename);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(GET_MODEL_SPEC, args);

            ModelSpec retval = null;
            if (response != null)
            {
                dict = response.GetMap();
                // Spec objects are not bound to the repository, unlike model objects.
                retval = ModelSpec.Deserialize(dict[OBJECT].GetString());
            }
            return retval;
        }

        /// <summary>
        /// Needs only the connection name; returns the server's string, or null when either the
        /// response or its Value is null.
        /// </summary>
        public string GetServerVersion()
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(GET_SERVER_VERSION, args);

            // Checks Value as well as the response, so a Variant that exists but holds nothing
            // still gives null instead of a GetString call.
            return response != null && response.Value != null ? response.GetString() : null;
        }

        /// <summary>
        /// Same null rule as GetServerVersion, but falls back to an empty list so callers can
        /// always iterate.
        /// </summary>
        public List<string> GetWorkspaces()
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(GET_WORKSPACES, args);

            return response != null && response.Value != null ? response.GetStringList() : new List<string>();
        }

        /// <summary>
        /// Filters the default File and Container listing by file extension; references that are
        /// not files always pass, whatever their names.
        /// </summary>
        public List<Reference> GetListing(string path, List<string> allowedExtensions)
        {
            List<Reference> refList = GetListing(path);
            List<Reference> filteredRefList = new List<Reference>();
            foreach (Reference _ref in refList)
            {
                if (_ref.RefType == Reference.ReferenceType.FILE)
                {
                    // Splits on every dot, so only the last segment counts: "report.tar.gz" gives
                    // "gz" and ".profile" gives "profile".
                    string[] nameToks = _ref.Name.Split('.');
                    // A name with no dot, such as "README", gets an empty extension; it is kept
                    // only when the allowed list holds an empty string.
                    string ext = nameToks.Length > 1 ? nameToks[nameToks.Length - 1] : "";
                    // List.Contains uses plain string equality, so entries must match case exactly
                    // and leave out the dot: "pdf", not ".PDF".
                    if (allowedExtensions.Contains(ext))
                    {
                        filteredRefList.Add(_ref);
                    }
                }
                else
                {
                    // Containers and any other non-file references are kept unfiltered so that
                    // folders stay navigable.
                    filteredRefList.Add(_ref);
                }
            }
            return filteredRefList;
        }


        /// <summary>
        /// Returns the list of references under the given path whose types are among the given model specs.
        /// </summary>
        public List<Reference> GetListing(string path, List<ModelSpec> allowedTypes)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(path);
            // Only TypeName is sent, so the server filters by type name, not by the full spec.
            List<string> typenames = new List<string>(allowedTypes.Count);
            foreach (ModelSpec m in allowedTypes)
            {
                typenames.Add(m.TypeName);
            }
            // TYPE carries a list of names here, while CreateModelObject and GetModelSpec put a
            // single string under the same key.
            dict[TYPE] = VariantFactory.CreateVariant(typenames);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(GET_LISTING, args);
            List<Reference> retval = new List<Reference>();
            if (response != null)
            {
                dict = response.GetMap();
                // The listing sits under the LIST key of the reply map; the empty retval is passed
                // to GetReferenceList and the value it returns becomes the result.
                Variant v = dict[LIST];
                retval = v.GetReferenceList(retval);
            }
            return retval;
        }

        /// <summary>
        /// Sends the object's full serialized state and returns the server's updated copy bound to
        /// this repository, or null when no value comes back.
        /// </summary>
        public ModelObject UpdateModelObject(ModelObject toUpdate)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(this.connection.Name);
            dict[OBJECT] = VariantFactory.CreateVariant(toUpdate.Serialize());
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(UPDATE_MODEL_OBJECT, args);

            ModelObject retval = null;
            if (response != null)
            {
                dict = response.GetMap();
                retval = ModelObject.Deserialize(dict[OBJECT].GetString());
                retval.Repository = this;
            }
            return retval;
        }

        /// <summary>
        /// Replaces alert subscriptions: each path maps to an OR of the ALERT_ flags. For example,
        /// ALERT_CHILD_ADDED | ALERT_PROPERTY_CHANGED = 1 | 4 = 5.
        /// </summary>
        public void UpdateSubscriptions(Dictionary<string, int> subscriptions)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            Dictionary<string, Variant> alerts = new Dictionary<string, Variant>();
            foreach (string path in subscriptions.Keys)
            {
                // The int mask is widened to long before the Variant is made, so the server
                // receives a long-valued entry.
                long alertMask = subscriptions[path];
                alerts[path] = VariantFactory.CreateVariant(alertMask);
            }
            dict[ALERTS] = VariantFactory.CreateVariant(alerts);
            Variant args = VariantFactory.CreateVariant(dict);

            // No reply value is read; the call is made for its effect and any reported error goes
            // through CheckException.
            this.ExecuteOperation(UPDATE_SUBSCRIPTIONS, args);
        }

        /// <summary>
        /// Single path for every call: build the request, serialize it, execute it, deserialize the
        /// reply, check for an exception, and then decode the value.
        /// </summary>
        private Variant ExecuteOperation(string operation, Variant args)
        {
            ConnectorRequest request = new ConnectorRequest();
            request.controller = CONTROLLER_NAME;
            request.operation = operation;
            // A null argument Variant is sent as null parameters; every public method here passes
            // a map.
            request.parameters = args != null ? args.Serialize() : null;

            // The connector both serializes the request and parses the reply, so the wire format
            // belongs entirely to the connector.
            string requestString = this.connector.Serialize(request);

            string responseString = this.connector.Execute(requestString);

            ConnectorResponse response = this.connector.Deserialize(responseString);

            // Runs before the value is decoded, so any error the connector finds in the response
            // is handled before callers see a result.
            this.connector.CheckException(response);

            // A missing response value gives null. That null is what the public methods test to
            // choose between their fallbacks and the decoded result.
            Variant retval = response.value != null ? Variant.Deserialize(response.value) : null;

            return retval;
        }

        /// <summary>
        /// Asks whether the given action is allowed on the object's path; a null response counts as
        /// not permitted.
        /// </summary>
        public bool HasPermission(ModelObject obj, string action)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(obj.Path);
            dict[ACTION] = VariantFactory.CreateVariant(action);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(HAS_PERMISSION, args);

            return response != null ? response.GetBoolean() : false;
        }

        /// <summary>
        /// Sends the whole serialized object, not just its path, and returns the boolean read
        /// directly from the response.
        /// </summary>
        public bool LockObject(ModelObject obj, bool recursive)
        {
            bool retval = false;
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[OBJECT] = VariantFactory.CreateVariant(obj.Serialize());
            dict[RECURSIVE] = VariantFactory.CreateVariant(recursive);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(LOCK_OBJECT, args);

            retval = response.GetBoolean();

            return retval;
        }

        /// <summary>
        /// Mirror of LockObject under the unlockObject operation, with the same request shape and
        /// boolean result.
        /// </summary>
        public bool UnlockObject(ModelObject obj, bool recursive)
        {
            bool retval = false;
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[OBJECT] = VariantFactory.CreateVariant(obj.Serialize());
            dict[RECURSIVE] = VariantFactory.CreateVariant(recursive);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(UNLOCK_OBJECT, args);

            retval = response.GetBoolean();

            return retval;
        }

        /// <summary>
        /// Identifies the object by path and ignores the reply; the caller's ModelObject is not
        /// refreshed afterwards.
        /// </summary>
        public void RemoveFromVersionControl(ModelObject obj, bool recursive)
        {
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(obj.Path);
            dict[RECURSIVE] = VariantFactory.CreateVariant(recursive);
            Variant args = VariantFactory.CreateVariant(dict);

            this.ExecuteOperation(REMOVE_FROM_VERSION_CONTROL, args);
        }

        /// <summary>
        /// Builds one VersionHistory per entry of the reply map, in the map's enumeration order; a
        /// null response gives an empty list.
        /// </summary>
        public List<VersionHistory> GetVersionHistory(string path)
        {
            List<VersionHistory> retval = new List<VersionHistory>();
            Dictionary<string, Variant> dict = new Dictionary<string, Variant>();
            dict[CONNECTION_NAME] = VariantFactory.CreateVariant(connection.Name);
            dict[PATH] = VariantFactory.CreateVariant(path);
            Variant args = VariantFactory.CreateVariant(dict);

            Variant response = this.ExecuteOperation(GET_VERSION_HISTORY, args);
            if (response != null)
            {
                Dictionary<string, Variant> map = response.GetMap();
                // Each key is a version label, and its value is a submap holding the date, comment
                // and user entries.
                foreach (string key in map.Keys)
                {
                    Dictionary<string, Variant> submap = map[key].GetMap();
                    VersionHistory history = new VersionHistory();
                    // Reading submap entries by indexer means every version entry must carry all
                    // three keys.
                    history.CheckinDate = submap[CHECKIN_DATE].GetDate();
                    history.Comment = submap[COMMENT].GetString();
                    history.User = submap[CHECKIN_USER].GetString();
                    // The version label comes from the outer map key, not from the submap.
                    history.Version = key;
                    retval.Add(history);
                }
            }
            return retval;
        }
    }
}
