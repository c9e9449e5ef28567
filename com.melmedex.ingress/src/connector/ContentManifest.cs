/*
 * The content to add to the repository: local files, each with the repository path it goes to.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace com.melmedex.ingress.connector
{
    public class ContentManifest
    {
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        /// <summary>Local file path and repository path of each entry.</summary>
        public IList<KeyValuePair<string, string>> Entries
        {
            get { return entries; }
        }

        public void Add(string localFile, string repositoryPath)
        {
            entries.Add(new KeyValuePair<string, string>(Path.GetFullPath(localFile), repositoryPath));
        }

        public string Serialize()
        {
            return new XElement("manifest", entries.Select(e => new XElement("entry", new XAttribute("file", e.Key), new XAttribute("path", e.Value)))).ToString();
        }

        public static ContentManifest Deserialize(string xml)
        {
            ContentManifest manifest = new ContentManifest();
            foreach (XElement e in XElement.Parse(xml).Elements("entry"))
                manifest.entries.Add(new KeyValuePair<string, string>((string)e.Attribute("file"), (string)e.Attribute("path")));
            return manifest;
        }
    }
}
