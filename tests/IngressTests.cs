/*
 * Exercises the Repository client end to end. Before each test, a fresh RepositoryServer is
 * started behind an HttpServer on a free loopback port, and Repository objects reach it through
 * CSConnector. Several Repository objects made for different users share one server, which is how
 * one user's checkouts, locks and permissions become visible to another. The server object is also
 * read directly to see what a call stored. The last tests call ModelObject, ModelSpec and Variant
 * members directly to check the rules for checkin status, names, properties, permissions and
 * serialization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.melmedex.ingress.commons.serializable;
using com.melmedex.ingress.connector;
using com.melmedex.ingress.connector.model;
using com.melmedex.ingress.connector.model.spec;
using com.melmedex.ingress.connector.search;
using IngressServer;
using NUnit.Framework;

namespace Prireza.Tests
{
    /// <summary>
    /// The data-management client through Repository, against the stand-in server on this machine.
    /// </summary>
    [TestFixture]
    public class IngressTests
    {
        private HttpServer _http;
        /// <summary>
        /// Kept so that tests can read server state directly, such as stored subscriptions.
        /// </summary>
        private RepositoryServer _server;
        private string _url;
        /// <summary>
        /// Scratch directory for local files and downloads; SetUp empties it before each test.
        /// </summary>
        private string _work;

        /// <summary>
        /// Each Repository is one connection for one user, and CurrentUser is the name that checkin
        /// status compares owners with, as the rules test shows.
        /// </summary>
        private Repository Connect(string user)
        {
            Repository repo = new Repository(new ConnectionInfo(user, new CSConnector(_url)));
            repo.CurrentUser = user;
            return repo;
        }

        [SetUp]
        public void SetUp()
        {
            // Binding to port 0 lets the system pick a free port; the listener is then stopped so
            // that HttpServer can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = "http://127.0.0.1:" + port + "/";
            _server = new RepositoryServer();
            _http = new HttpServer(_url, _server);
            // The directory is deleted and recreated, so files from an earlier test cannot cause
            // the "exists" failure that the content test expects only on its second download.
            _work = Path.Combine(Path.GetTempPath(), "prireza-tests", "ingress");
            if (Directory.Exists(_work))
                Directory.Delete(_work, true);
            Directory.CreateDirectory(_work);
        }

        [TearDown]
        public void TearDown()
        {
            // Disposing the HTTP server releases its port; every test gets a new server and port.
            _http.Dispose();
        }

        private string LocalFile(string name, string text)
        {
            string path = Path.Combine(_work, name);
            // Overwrites any file of that name and returns the full path for the upload calls.
            File.WriteAllText(path, text);
            return path;
        }

        [Test]
        public void ConnectsAndListsWorkspaces()
        {
            Repository repo = Connect("alice");
            Assert.That(repo.GetServerVersion(), Is.EqualTo(RepositoryServer.Version));
            repo.CreateModelObject("/A", "Container");
            repo.CreateModelObject("/B", "Container");
            // The top-level containers are the workspaces, returned by name in this order.
            Assert.That(repo.GetWorkspaces(), Is.EqualTo(new[] { "A", "B" }));
        }

        [Test]
        public void CreatesFindsUpdatesListsAndDeletesObjects()
        {
            Repository repo = Connect("alice");
            ModelObject project = repo.CreateModelObject("/P", "Container");
            ModelObject template = new ModelObject { Name = "model.dat", Path = "/P/model.dat" };
            template.SetFile(true);
            template.AddProperty("General", "description", VariantFactory.CreateVariant("a model"));
            // The server fills in type and creator: a template marked as a file comes back typed
            // File, with the connected user as creator.
            ModelObject model = repo.CreateModelObject(template);
            Assert.That(new object[] { model.IsFile(), model.GetTypeName(), model.GetCreator(), model.GetProperty("description").GetString() },
                Is.EqualTo(new object[] { true, "File", "alice", "a model" }));
            Assert.That(repo.FindById(model.ArchiveId).Path, Is.EqualTo("/P/model.dat"));
            // A missing path gives null rather than an exception.
            Assert.That(repo.FindByPath("/P/none"), Is.Null);
            model.SetUserProperty("description", VariantFactory.CreateVariant("changed"));
            Assert.That(repo.UpdateModelObject(model).GetProperty("description").GetString(), Is.EqualTo("changed"));
            repo.CreateModelObject("/P/notes.txt", "File");
            repo.CreateModelObject("/P/Sub", "Container");
            // The listing gives name and reference type, with Sub before the two files.
            Assert.That(repo.GetListing("/P").Select(r => r.Name + ":" + r.RefType), Is.EqualTo(new[] { "Sub:CONTAINER", "model.dat:FILE", "notes.txt:FILE" }));
            // An extension filter keeps containers, but only the files with a listed extension, so
            // notes.txt stays and model.dat does not.
            Assert.That(repo.GetListing("/P", new List<string> { "txt" }).Select(r => r.Name), Is.EqualTo(new[] { "Sub", "notes.txt" }));
            // Creating at a taken path, or with a colon in the name, throws CSConnectorException
            // with a message naming the cause.
            Assert.That(() => repo.CreateModelObject("/P/notes.txt", "File"), Throws.InstanceOf<CSConnectorException>().With.Message.Contains("exists"));
            Assert.That(() => repo.CreateModelObject("/P/a:b", "File"), Throws.InstanceOf<CSConnectorException>().With.Message.Contains("Invalid name"));
            Assert.That(repo.DeleteModelObject("/P/notes.txt"), Is.True);
            Assert.That(repo.DeleteModelObjectById(project.ArchiveId), Is.True);
            Assert.That(repo.FindByPath("/P/model.dat"), Is.Null, "deleting a container deletes what it holds");
            // Deleting a path that is already gone returns false rather than throwing.
            Assert.That(repo.DeleteModelObject("/P"), Is.False);
        }

        [Test]
        public void VersionControlChecksOutInAndUndoesWithHistoryLocksAndPermissions()
        {
            Repository alice = Connect("alice"), bob = Connect("bob");
            alice.CreateModelObject("/P", "Container");
            // SendChanges uploads the local file to a new path, and the object starts outside
            // version control with checkin disabled.
            alice.SendChanges(LocalFile("a.txt", "one"), "/P/a.txt");
            ModelObject a = alice.FindByPath("/P/a.txt");
            Assert.That(a.GetCheckinStatus(), Is.EqualTo(CheckinStatus.CHECKIN_DISABLED));
            Assert.That(a.IsUnderVersionControl() || a.IsModified(), Is.False);
            // Adding to version control records version 1, whose history comment is "Added to
            // version control".
            a = alice.AddToVersionControl(a, false);
            Assert.That(a.IsUnderVersionControl(), Is.True);
            Assert.That(a.GetCheckinStatus(), Is.EqualTo(CheckinStatus.CHECKED_IN));
            a = alice.Checkout(a, false);
            Assert.That(a.GetCheckinStatus(), Is.EqualTo(CheckinStatus.CHECKED_OUT_BY_CURRENT_USER));
            // A second connection as bob sees alice's checkout as another user's, and his own
            // checkout fails with a message naming her.
            ModelObject seenByBob = bob.FindByPath("/P/a.txt");
            Assert.That(seenByBob.GetCheckinStatus(), Is.EqualTo(CheckinStatus.CHECKED_OUT_BY_ANOTHER_USER));
            Assert.That(() => bob.Checkout(seenByBob, false), Throws.InstanceOf<CSConnectorException>().With.Message.Contains("checked out by alice"));
            a.SetUserProperty("rev", VariantFactory.CreateVariant("B"));
            // Checkin stores the property changed while the object was checked out and records
            // version 2 with the given comment.
            a = alice.Checkin(a, "second", false);
            Assert.That(a.GetCheckinStatus(), Is.EqualTo(CheckinStatus.CHECKED_IN));
            Assert.That(a.GetProperty("rev").GetString(), Is.EqualTo("B"));
            a = alice.Checkout(a, false);
            a.SetUserProperty("rev", VariantFactory.CreateVariant("C"));
            a = alice.UndoCheckout(a, false);
            Assert.That(a.GetProperty("rev").GetString(), Is.EqualTo("B"), "undo returns to the last version");
            List<VersionHistory> history = alice.GetVersionHistory("/P/a.txt");
            Assert.That(history.Select(h => h.Version + " " + h.User + " " + h.Comment), Is.EqualTo(new[] { "1 alice Added to version control", "2 alice second" }));
            Assert.That(history[1].CheckinDate, Is.GreaterThanOrEqualTo(history[0].CheckinDate));

            // Alice's lock reads as her own lock to her and as another user's lock to bob; bob's
            // unlock returns false rather than throwing, while hers returns true.
            Assert.That(alice.LockObject(a, false), Is.True);
            Assert.That(alice.FindByPath("/P/a.txt").GetCheckinStatus(), Is.EqualTo(CheckinStatus.LOCKED_BY_CURRENT_USER));
            Assert.That(bob.FindByPath("/P/a.txt").GetCheckinStatus(), Is.EqualTo(CheckinStatus.LOCKED_BY_ANOTHER_USER));
            Assert.That(bob.UnlockObject(a, false), Is.False);
            Assert.That(alice.UnlockObject(a, false), Is.True);

            ModelObject folder = alice.FindByPath("/P");
            // Restricting modify to alice on the container is saved with UpdateModelObject; after
            // that bob lacks modify on the file inside, while download is still granted.
            folder.SetPermissions("modify", new[] { new ModelObject { Name = "alice" } }, false);
            alice.UpdateModelObject(folder);
            Assert.That(alice.HasPermission(a, "modify"), Is.True);
            Assert.That(bob.HasPermission(a, "modify"), Is.False, "the container's permission applies to what it holds");
            Assert.That(bob.FindByPath("/P/a.txt").HasPermission("modify"), Is.False);
            Assert.That(bob.GetGrantedPermissions("/P/a.txt")["modify"], Is.False);
            Assert.That(bob.GetGrantedPermissions("/P/a.txt")["download"], Is.True);
        }

        [Test]
        public void SearchesAndMovesContent()
        {
            Repository repo = Connect("alice");
            repo.CreateModelObject("/P", "Container");
            // The manifest pairs local files with target paths; /Q was never created, so that pair
            // lands in failed_xfers with a message and the other pair in completed_xfers.
            Dictionary<string, List<string>> added = repo.AddContent(Manifest(LocalFile("x.txt", "xx"), "/P/x.txt", LocalFile("y.dat", "yy"), "/Q/y.dat"));
            Assert.That(added["completed_xfers"], Is.EqualTo(new[] { "/P/x.txt" }));
            Assert.That(added["failed_xfers"].Single(), Does.Contain("No object at /Q"));
            ModelObject x = repo.FindByPath("/P/x.txt");
            x.AddProperty("General", "description", VariantFactory.CreateVariant("Antenna results"));
            x.AddProperty("General", "size", VariantFactory.CreateVariant(42L));
            repo.UpdateModelObject(x);
            // Keyword search finds "Antenna results" with an upper-case keyword, so case is
            // ignored.
            Assert.That(repo.FindByKeyword("ANTENNA").Select(r => r.Path), Is.EqualTo(new[] { "/P/x.txt" }));
            // ALL needs every condition: size 42 > 40 and a name LIKE x%; with size < 40, nothing
            // matches.
            Assert.That(repo.FindByQuery(new Query(QueryMatch.ALL).Add("size", Condition.GREATER_THAN, VariantFactory.CreateVariant(40L))
                .Add("name", Condition.LIKE, VariantFactory.CreateVariant("x%"))).Single().Name, Is.EqualTo("x.txt"));
            Assert.That(repo.FindByQuery(new Query(QueryMatch.ALL).Add("size", Condition.LESS_THAN, VariantFactory.CreateVariant(40L))), Is.Empty);
            // ANY needs just one condition: x.txt fails both (42 is not < 40 and it is not a
            // container), while /P matches by type, so /P is the single result.
            Assert.That(repo.FindByQuery(new Query(QueryMatch.ANY).Add("size", Condition.LESS_THAN, VariantFactory.CreateVariant(40L))
                .Add("type", Condition.EQUAL, VariantFactory.CreateVariant("Container"))).Single().Path, Is.EqualTo("/P"));
            // An example object with only size 42 set finds x.txt, the one object with that value.
            ModelObject example = new ModelObject();
            example.SetUserProperty("size", VariantFactory.CreateVariant(42L));
            Assert.That(repo.ExecuteQuery(example).Single().Path, Is.EqualTo("/P/x.txt"));

            string local = LocalFile("changed.txt", "new text");
            // GetChanges compares the local file with the stored content: it reports modified
            // before the upload and unchanged after SendChanges.
            Assert.That(repo.GetChanges(local, "/P/x.txt")["modified"], Is.EqualTo(new[] { "/P/x.txt" }));
            Assert.That(repo.SendChanges(local, "/P/x.txt")["completed_xfers"], Is.EqualTo(new[] { "/P/x.txt" }));
            Assert.That(repo.GetChanges(local, "/P/x.txt")["unchanged"], Is.EqualTo(new[] { "/P/x.txt" }));
            string destination = Path.Combine(_work, "out");
            Directory.CreateDirectory(destination);
            // Downloads land in the destination under each object's name; a missing path fails on
            // its own in failed_xfers without stopping the rest.
            Dictionary<string, List<string>> got = repo.GetContent(new List<string> { "/P/x.txt", "/P/none" }, new DirectoryInfo(destination), false, false);
            Assert.That(File.ReadAllText(Path.Combine(destination, "x.txt")), Is.EqualTo("new text"));
            Assert.That(got["failed_xfers"].Single(), Does.Contain("No object at /P/none"));
            // A second download into the same directory fails with "exists", because x.txt is
            // already there.
            Assert.That(repo.GetContent(new List<string> { "/P/x.txt" }, new DirectoryInfo(destination), false, false)["failed_xfers"].Single(), Does.Contain("exists"));
            // With true as the third argument, a missing directory or a file given as destination
            // throws CSConnectorException.
            Assert.That(() => repo.GetContent(new List<string> { "/P/x.txt" }, new DirectoryInfo(Path.Combine(_work, "missing")), true, false),
                Throws.InstanceOf<CSConnectorException>().With.Message.Contains("does not exist"));
            Assert.That(() => repo.GetContent(new List<string> { "/P/x.txt" }, new FileInfo(local), true, false),
                Throws.InstanceOf<CSConnectorException>().With.Message.StartsWith("Destination is not a directory"));
            // The two alert flags are combined with |, and the server is expected to store the
            // result for alice's /P as 33.
            repo.UpdateSubscriptions(new Dictionary<string, int> { { "/P", Repository.ALERT_CHILD_ADDED | Repository.ALERT_DOWNLOAD } });
            Assert.That(_server.SubscriptionsOf("alice")["/P"], Is.EqualTo(33));
        }

        private static ContentManifest Manifest(params string[] fileAndPath)
        {
            ContentManifest m = new ContentManifest();
            for (int i = 0; i < fileAndPath.Length; i += 2)
                m.Add(fileAndPath[i], fileAndPath[i + 1]);
            return m;
        }

        [Test]
        public void ModelObjectXmlRoundTripsAndFetchesChildren()
        {
            Repository repo = Connect("alice");
            repo.CreateModelObject("/P", "Container");
            repo.CreateModelObject("/P/Q", "Container");
            repo.CreateModelObject("/P/Q/deep.txt", "File");
            ModelObject p = repo.FindByPath("/P");
            p.AddProperty("Notes", "note", VariantFactory.CreateVariant("kept"));
            // The XML copy keeps the dynamic property together with its group, the child names,
            // the spec and the parent reference.
            ModelObject copy = ModelObject.Deserialize(p.Serialize());
            Assert.That(copy.GetProperty("note").GetString(), Is.EqualTo("kept"));
            Assert.That(copy.DynamicProperties["note"], Is.EqualTo("Notes"));
            Assert.That(copy.GetChildNames(), Is.EqualTo(new[] { "Q" }));
            Assert.That(copy.Spec.TypeName, Is.EqualTo("Container"));
            Assert.That(copy.GetPropertySpec("description").Type, Is.EqualTo(VariantDataType.STRING));
            Assert.That(copy.Parent.Path, Is.EqualTo("/"));
            // The copy is given the repository before its descendants are looked up, and deep.txt
            // is then reached from it through the relative path Q/deep.txt.
            copy.Repository = repo;
            ModelObject deep = copy.GetDescendent("Q/deep.txt");
            Assert.That(deep.Path + " " + deep.IsFile(), Is.EqualTo("/P/Q/deep.txt True"));
            Assert.That(copy.GetChild("Q").HasChild("deep.txt"), Is.True);
            // A missing name along the path gives null.
            Assert.That(copy.GetDescendent("Q/none"), Is.Null);
            // deep.txt, read from the server, offers binary and txt as comparison formats, in any
            // order.
            Assert.That(deep.GetComparisonFormats(new List<ModelObject> { deep }), Is.EquivalentTo(new[] { "binary", "txt" }));
            ModelObject stub = copy.GetChild("Q");
            Assert.That(stub.GetTypeName(), Is.EqualTo("Container"), "a child stub keeps the type name of its reference");
            Assert.That(stub.GetComparisonFormats(new List<ModelObject> { stub }), Is.Empty, "an object not read from the server has no formats");
        }

        // ---- rules ----

        [Test]
        public void CheckinStatusFollowsPolicyOwnerAndUser()
        {
            Repository repo = Connect("alice");
            ModelObject o = new ModelObject { Repository = repo };
            // The static overload takes the policy and owner strings directly, so each case can be
            // checked without creating objects on the server.
            Func<string, string, CheckinStatus> status = (policy, owner) => ModelObject.GetCheckinStatus(o, policy, owner);
            Assert.That(status("checkinDisabled", ""), Is.EqualTo(CheckinStatus.CHECKIN_DISABLED));
            Assert.That(status("versioned", ""), Is.EqualTo(CheckinStatus.CHECKED_IN));
            Assert.That(status("versioned", "alice"), Is.EqualTo(CheckinStatus.CHECKED_OUT_BY_CURRENT_USER));
            Assert.That(status("versioned", "bob"), Is.EqualTo(CheckinStatus.CHECKED_OUT_BY_ANOTHER_USER));
            // With lockingEnabled, an owner other than the current user gives
            // LOCKED_BY_ANOTHER_USER.
            Assert.That(status("lockingEnabled", "bob"), Is.EqualTo(CheckinStatus.LOCKED_BY_ANOTHER_USER));
            repo.AdminUser = true;
            Assert.That(status("lockingEnabled", "bob"), Is.EqualTo(CheckinStatus.LOCKED_BY_CURRENT_USER), "an administrator counts as the owner");
            repo.CurrentUser = null;
            Assert.That(status("versioned", "bob"), Is.EqualTo(CheckinStatus.CHECKED_OUT_BY_ANOTHER_USER), "no user is never the owner");
        }

        [Test]
        public void NamesPropertiesAndPermissionsFollowTheRules()
        {
            // With false as the second argument a leading double underscore is accepted; with true
            // it is rejected.
            Assert.That(new[] { "a.txt", "My Model", "__x" }.Select(n => ModelSpec.IsValidItemName(n, false)), Is.All.True);
            // An empty name, a leading space, a dot, a double dot, a slash and a question mark are
            // all rejected.
            Assert.That(new[] { "", " a", ".", "..", "a/b", "a?" }.Select(n => ModelSpec.IsValidItemName(n, false)), Is.All.False);
            Assert.That(ModelSpec.IsValidItemName("__x", true), Is.False);
            ModelObject o = new ModelObject();
            o.AddProperty("General", "p", VariantFactory.CreateVariant("1"));
            // Adding a name that is already present throws InvalidNameException rather than
            // replacing the value.
            Assert.Throws<InvalidNameException>(() => o.AddProperty("General", "p", VariantFactory.CreateVariant("2")));
            o.RemoveProperty("p");
            o.SetUserProperty("fixed", VariantFactory.CreateVariant("1"));
            o.RemoveProperty("fixed");
            Assert.That(o.Properties.Keys, Is.EqualTo(new[] { "fixed" }), "only dynamic properties are removed");
            // __allowed_actions__ holds the actions that HasPermission checks; an action not
            // listed, such as delete, gives false.
            o.SetUserProperty("__allowed_actions__", VariantFactory.CreateVariant(new List<string> { "access" }));
            Assert.That(new[] { o.HasPermission("access"), o.HasPermission("delete") }, Is.EqualTo(new[] { true, false }));
            o.SetPermissions("modify", new[] { new ModelObject { Name = "a" } }, false);
            // With true, the names are added after the existing ones and a name already there is
            // kept once, so [a] plus [b, a] gives [a, b]; the two-argument call below replaces the
            // list with [c].
            o.SetPermissions("modify", new[] { new ModelObject { Name = "b" }, new ModelObject { Name = "a" } }, true);
            Assert.That(o.GetProperty("__permission_modify__").GetStringList(), Is.EqualTo(new[] { "a", "b" }));
            o.SetPermissions("modify", new[] { new ModelObject { Name = "c" } });
            Assert.That(o.GetProperty("__permission_modify__").GetStringList(), Is.EqualTo(new[] { "c" }));
        }

        [Test]
        public void VariantsOfEveryKindRoundTrip()
        {
            Reference parent = new Reference { ArchiveId = "1", Name = "P", Path = "/P", RefType = Reference.ReferenceType.CONTAINER };
            Reference child = new Reference { ArchiveId = "2", Name = "f", Path = "/P/f", Parent = parent, RefType = Reference.ReferenceType.FILE };
            // Sub-millisecond ticks are added, so the date must round-trip at full precision.
            DateTime utc = new DateTime(2026, 12, 18, 10, 0, 0, 123, DateTimeKind.Utc).AddTicks(4567);
            // The map nests a hard reference with a parent, a UTC date, a double that is a third
            // of 1e-300, a list holding a string list and an undefined value, and an empty map.
            Variant v = VariantFactory.CreateVariant(new Dictionary<string, Variant> {
                { "ref", new Variant(VariantDataType.HARD_REFERENCE, child) },
                { "when", new Variant(VariantDataType.DATE, utc) },
                { "tiny", new Variant(VariantDataType.DOUBLE, 1e-300 / 3) },
                { "list", new Variant(VariantDataType.LIST, new[] { VariantFactory.CreateVariant(new List<string> { "a" }), new Variant(VariantDataType.UNDEFINED, null) }) },
                { "empty", VariantFactory.CreateVariant(new Dictionary<string, Variant>()) } });
            Variant back = Variant.Deserialize(v.Serialize());
            // Equality is checked on the whole nested value; the following lines check the
            // parent's reference type, the date kind and the empty map on their own.
            Assert.That(back, Is.EqualTo(v));
            Assert.That(back.GetMap()["ref"].GetReference().Parent.RefType, Is.EqualTo(Reference.ReferenceType.CONTAINER));
            Assert.That(back.GetMap()["when"].GetDate().Kind, Is.EqualTo(DateTimeKind.Utc));
            Assert.That(back.GetMap()["empty"].IsEmpty(), Is.True);
            // GetReferenceList fills the given list from a list of soft references, giving the
            // parent here.
            Assert.That(new Variant(VariantDataType.LIST, new[] { new Variant(VariantDataType.SOFT_REFERENCE, parent) }).GetReferenceList(new List<Reference>()), Is.EqualTo(new[] { parent }));
            // Two Variants differ when only their reference kind differs, and also when they hold
            // different references.
            Assert.That(new Variant(VariantDataType.SOFT_REFERENCE, child), Is.Not.EqualTo(new Variant(VariantDataType.HARD_REFERENCE, child)));
            Assert.That(new Variant(VariantDataType.HARD_REFERENCE, child), Is.Not.EqualTo(new Variant(VariantDataType.HARD_REFERENCE, parent)));
            Assert.That(new Variant(VariantDataType.HARD_REFERENCE, child).GetTypeName(), Is.EqualTo("HardReference"));
        }
    }
}
