/*
 * One item a search found: its path, archive id, name and type. Results are equal when their paths
 * and ids are.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace com.melmedex.ingress.connector.search
{
    public class SearchResult
    {
        public string Path { get; set; }

        public string ArchiveId { get; set; }

        public string Name { get; set; }

        public string TypeName { get; set; }

        public static string Serialize(IEnumerable<SearchResult> results)
        {
            // Null fields are written as empty attributes, because XAttribute rejects a null
            // value. They therefore read back as empty strings, not null.
            return new XElement("searchResults", results.Select(r => new XElement("result",
                new XAttribute("path", r.Path ?? ""), new XAttribute("id", r.ArchiveId ?? ""), new XAttribute("name", r.Name ?? ""), new XAttribute("type", r.TypeName ?? "")))).ToString();
        }

        public static HashSet<SearchResult> Deserialize(string xml)
        {
            // Collecting into a HashSet merges results with the same path and id. For example, two
            // result elements for /a with id 1 and different names give one entry.
            return new HashSet<SearchResult>(XElement.Parse(xml).Elements("result").Select(e => new SearchResult
            {
                Path = (string)e.Attribute("path"), ArchiveId = (string)e.Attribute("id"), Name = (string)e.Attribute("name"), TypeName = (string)e.Attribute("type")
            }));
        }

        public override bool Equals(object obj)
        {
            SearchResult other = obj as SearchResult;
            return other != null && Path == other.Path && ArchiveId == other.ArchiveId;
        }

        public override int GetHashCode()
        {
            // Hashes the path alone, which Equals also compares, so equal results share a hash.
            return (Path ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
