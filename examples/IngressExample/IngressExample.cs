/*
 * Runs one scripted session against a server and prints each result. It connects as a user taken
 * from the arguments, builds a small /Project tree and uploads a local text file. The file then
 * goes through properties, version control, locks, permissions, searches and downloads. Most steps
 * replace the local ModelObject with the one the repository call returns, so later steps see the
 * server's state. Local files live in a fresh temporary directory, and the created items and that
 * directory are removed before exit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.melmedex.ingress.commons.serializable;
using com.melmedex.ingress.connector;
using com.melmedex.ingress.connector.model;
using com.melmedex.ingress.connector.search;

namespace Examples
{
    /// <summary>
    /// mono IngressExample.exe SERVER_URL [USER]: walks through the client's operations against a server.
    /// </summary>
    public static class IngressExample
    {
        public static int Main(string[] args)
        {
            // The user defaults to "alice". The same name is given to the connection and set as
            // CurrentUser.
            string user = args.Length > 1 ? args[1] : "alice";
            Repository repo = new Repository(new ConnectionInfo(user, new CSConnector(args.Length > 0 ? args[0] : "http://127.0.0.1:8765/")));
            repo.CurrentUser = user;

            Console.WriteLine("server: " + repo.GetServerVersion());
            ModelObject project = repo.CreateModelObject("/Project", "Container");
            repo.CreateModelObject("/Project/Models", "Container");
            Console.WriteLine("workspaces: " + string.Join(", ", repo.GetWorkspaces()));

            string work = Path.Combine(Path.GetTempPath(), "ingress-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            string local = Path.Combine(work, "notes.txt");
            File.WriteAllText(local, "first version\n");
            // The file is sent to a path that does not exist yet, and then read back by path to
            // print what the server recorded.
            repo.SendChanges(local, "/Project/notes.txt");
            ModelObject notes = repo.FindByPath("/Project/notes.txt");
            Console.WriteLine("created " + notes.Path + " (" + notes.GetTypeName() + ", id " + notes.ArchiveId + ") by " + notes.GetCreator());
            notes.AddProperty("General", "description", VariantFactory.CreateVariant("meeting notes"));
            // AddProperty changes only the local object. UpdateModelObject sends it, and its
            // result replaces notes.
            notes = repo.UpdateModelObject(notes);
            Console.WriteLine("description: " + notes.GetProperty("description").GetString() + "; found by id: " + repo.FindById(notes.ArchiveId).Path);
            Console.WriteLine("listing /Project: " + string.Join(", ", repo.GetListing("/Project").Select(r => r.Name + " " + r.RefType)));
            // The filter lists extensions without a leading dot.
            Console.WriteLine("listing /Project, .txt only: " + string.Join(", ", repo.GetListing("/Project", new List<string> { "txt" }).Select(r => r.Name)));

            notes = repo.AddToVersionControl(notes, false);
            Console.WriteLine("under version control: " + notes.IsUnderVersionControl() + ", status " + notes.GetCheckinStatus());
            notes = repo.Checkout(notes, false);
            Console.WriteLine("checked out: " + notes.GetCheckinStatus());
            File.WriteAllText(local, "second version\n");
            // GetChanges runs before the edit is sent, so it lists the pending differences between
            // the local file and the item.
            Console.WriteLine("changes: " + string.Join("; ", repo.GetChanges(local, notes.Path).Select(kv => kv.Key + " " + string.Join(",", kv.Value))));
            // The extra arguments pass true and the comment "second version", which the version
            // history below then prints.
            repo.SendChanges(local, notes.Path, true, "second version");
            notes = repo.FindByPath(notes.Path);
            Console.WriteLine("checked in: " + notes.GetCheckinStatus());
            foreach (VersionHistory v in repo.GetVersionHistory(notes.Path))
                Console.WriteLine("  version " + v.Version + " by " + v.User + ": " + v.Comment);
            notes = repo.Checkout(notes, false);
            // Checking out and at once undoing it shows the status the item returns to.
            notes = repo.UndoCheckout(notes, false);
            Console.WriteLine("after undo checkout: " + notes.GetCheckinStatus());
            // The lock call's result is printed next to a status read fresh by path, because notes
            // is not replaced here.
            Console.WriteLine("locked: " + repo.LockObject(notes, false) + ", status " + repo.FindByPath(notes.Path).GetCheckinStatus());
            Console.WriteLine("unlocked: " + repo.UnlockObject(notes, false));

            ModelObject models = repo.FindByPath("/Project/Models");
            // The grantee is a ModelObject with only Name set. The change reaches the server
            // through the next line, whose result is not kept.
            models.SetPermissions("create", new[] { new ModelObject { Name = "bob" } }, false);
            repo.UpdateModelObject(models);
            Console.WriteLine("may " + user + " create in /Project/Models: " + repo.HasPermission(models, "create")
                + "; granted on /Project: " + string.Join(",", repo.GetGrantedPermissions("/Project").Where(p => p.Value).Select(p => p.Key)));

            Console.WriteLine("keyword 'meeting': " + string.Join(", ", repo.FindByKeyword("meeting")));
            Query query = new Query(QueryMatch.ALL).Add("name", Condition.LIKE, VariantFactory.CreateVariant("%.txt"));
            Console.WriteLine("query name LIKE %.txt: " + string.Join(", ", repo.FindByQuery(query)));
            string download = Path.Combine(work, "download");
            Directory.CreateDirectory(download);
            Dictionary<string, List<string>> got = repo.GetContent(new List<string> { notes.Path }, new DirectoryInfo(download), true, false);
            // Indexing throws KeyNotFoundException if the result has no "completed_xfers" entry.
            Console.WriteLine("content: " + string.Join(", ", got["completed_xfers"]) + " holds " + File.ReadAllText(Path.Combine(download, "notes.txt")).Trim());
            try
            {
                // The "missing" directory is never created, so this download goes to a destination
                // that does not exist. The CSConnectorException it raises is caught and printed.
                repo.GetContent(new List<string> { notes.Path }, new DirectoryInfo(Path.Combine(work, "missing")), true, false);
            }
            catch (CSConnectorException e)
            {
                Console.WriteLine("missing destination: " + e.Message);
            }

            // The copy comes from the serialized text of /Project. Repository is set on it before
            // GetChildNames and GetDescendent are called.
            ModelObject copy = ModelObject.Deserialize(repo.FindByPath("/Project").Serialize());
            copy.Repository = repo;
            Console.WriteLine("round trip of /Project: children " + string.Join(", ", copy.GetChildNames()) + "; descendent " + copy.GetDescendent("Models").Path);
            // Models is deleted first by path, then Project by the id kept from the object created
            // at the start.
            Console.WriteLine("deleted by path: " + repo.DeleteModelObject("/Project/Models") + ", by id: " + repo.DeleteModelObjectById(project.ArchiveId));
            // Reached only if no step threw anything but the caught exception. Otherwise the
            // temporary directory stays behind.
            Directory.Delete(work, true);
            return 0;
        }
    }
}
