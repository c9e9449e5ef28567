/*
 * A property query: terms that compare a property with a value, of which all or any must hold.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using com.melmedex.ingress.connector.model;

namespace com.melmedex.ingress.connector.search
{
    public class Query
    {
        /// <summary>One comparison of a property with a value.</summary>
        public class Term
        {
            public string Property;
            public Condition Condition;
            public Variant Value;
        }

        private readonly List<Term> terms = new List<Term>();

        public Query(QueryMatch match)
        {
            Match = match;
        }

        public QueryMatch Match { get; private set; }

        /// <summary>
        /// Exposes the live list, so changes made through it change the query.
        /// </summary>
        public IList<Term> Terms
        {
            get { return terms; }
        }

        /// <summary>
        /// Returns this so calls can chain, as in new Query(QueryMatch.ALL).Add(...).Add(...).
        /// </summary>
        public Query Add(string property, Condition condition, Variant value)
        {
            terms.Add(new Term { Property = property, Condition = condition, Value = value });
            return this;
        }

        public string Serialize()
        {
            // Builds a query element with a match attribute and one term element per term, in
            // order. Each term's text content is its value's serialized string, which XElement
            // escapes.
            return new XElement("query", new XAttribute("match", Match),
                terms.Select(t => new XElement("term", new XAttribute("property", t.Property), new XAttribute("condition", t.Condition), t.Value.Serialize()))).ToString();
        }

        public static Query Deserialize(string xml)
        {
            XElement root = XElement.Parse(xml);
            Query query = new Query((QueryMatch)System.Enum.Parse(typeof(QueryMatch), (string)root.Attribute("match")));
            foreach (XElement t in root.Elements("term"))
                query.Add((string)t.Attribute("property"), (Condition)System.Enum.Parse(typeof(Condition), (string)t.Attribute("condition")), Variant.Deserialize(t.Value));
            return query;
        }
    }
}
