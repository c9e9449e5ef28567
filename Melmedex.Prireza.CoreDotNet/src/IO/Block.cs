using System;
using System.Collections.Generic;
using System.Text;
using Melmedex.Prireza.CoreDotNet.Services;

namespace Melmedex.Prireza.CoreDotNet.IO
{
    /////
    /// <summary>
    /// Generic class for storing properties of a script. Derived classes can be created easily to specialize the functionality.
    /// </summary>
    public abstract class Block
    {
        private string _name;

        private List<BlockItem> _blockItemList = new List<BlockItem>();

        /////
        /// <summary>
        /// Initializes a new instance of the <see cref="Block"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public Block(string name)
        {
            _name = name;
        }


        /////
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /////
        /// <summary>
        /// A convenience method to add a new name-value pair to the block.
        /// Passed objects will be added to the script file so that they have
        /// "good ToString()" behavior, as expected by a properties script.
        /// 
        /// example:
        /// block.Add("valuetype", "Polar");
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        public bool Add(string name, object value)
        {
            if (!(value is Block))  // sub-blocks cannot be added through this call; use the other Add function
                _blockItemList.Add(new BlockItem(name, value));
            return true;
        }

        /////
        /// <summary>
        /// Provides a way to nest sub-blocks within a block. This is useful for
        /// creating hierarchical property scripts with blocks for properties that can be
        /// re-used many times within the script.
        /// </summary>
        /// <param name="subBlock">The sub block.</param>
        public void Add(Block subBlock)
        {
            _blockItemList.Add(new BlockItem(subBlock));
        }


        /////
        /// <summary>
        /// Adds a dictionary.
        /// </summary>
        public void AddDictionary<B>(string dictName, Dictionary<string, B> dict)
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            foreach (KeyValuePair<string, B> kvp in dict)
            {
                d.Add(kvp.Key, kvp.Value.ToString());  // ToString() might not give good strings if an actual Value type is being used
            }
            _blockItemList.Add(new BlockItem(dictName, d));
        }


        /////
        /// <summary>
        /// Adds the list of blocks.
        /// </summary>
        public void AddList<T>(string nameOfList, List<T> blocks) where T : Block
        {
            List<Block> blkList = new List<Block>();
            foreach (T blk in blocks)
            {
                if (blk != null)
                    blkList.Add(blk);
            }
            _blockItemList.Add(new BlockItem(nameOfList, blkList));
        }


        /////
        /// <summary>
        /// Add a list of primitives. A "primitive" is one of the base python types: Bool, Int32, Double, String, or enum.
        /// All the boxed values of are allowed, i.e. bool, int, double, string, or enum. Actually, any object
        /// that produces a valid Python value via its ToString() function should work.
        /// </summary>
        public void AddObjectList(string nameOfList, IEnumerable<object> objList)
        {
            _blockItemList.Add(new BlockItem(nameOfList, objList));
        }


        /// <summary>
        /// Adds the string list.
        /// </summary>
        public void AddStringList(string nameOfList, IEnumerable<string> stringList)
        {
            List<object> thelist = new List<object>();
            foreach (string s in stringList)
            {
                thelist.Add(s);
            }
            _blockItemList.Add(new BlockItem(nameOfList, thelist));
        }


        /////
        /// <summary>
        /// A string version of the block to support embedding submissions within another
        /// block, which is needed for imitating the behavior of nested elements in properties scripts.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            ToBlockString(sb, 0);
            return sb.ToString();
        }
        public void ToBlockString(StringBuilder builder, int indentLevel)
        {
            string prefix = GetIndentString(indentLevel);
            builder.AppendLine(prefix + "$begin '" + _name + "'");
            foreach (BlockItem item in _blockItemList)
            {
                item.AppendBlockItemString(builder, 1 + indentLevel);
            }
            builder.AppendLine(prefix + "$end '" + _name + "'");
        }

        public static string GetIndentString(int indentLevel)
        {
            return new string('\t', indentLevel);
        }

        public abstract void InjectFieldsInto(Block block);
    }

    public class BlockItem
    {
        private string _name;
        private object _val;
        private Block _block;
        private String _dictName;
        private Dictionary<string, string> _dict;
        private string _listName;
        private IEnumerable<Block> _blockList;
        private IEnumerable<object> _primitiveList;

        public BlockItem(string name, object val)
        {
            _name = name;
            _val = val;
        }

        public BlockItem(Block block)
        {
            _block = block;
        }

        public BlockItem(string dictionaryName, Dictionary<string, string> dict)
        {
            _dictName = dictionaryName;
            _dict = dict;
        }

        public BlockItem(string listName, IEnumerable<Block> blocks)
        {
            _listName = listName;
            _blockList = blocks;
        }

        public BlockItem(string listName, IEnumerable<object> primitiveList)
        {
            _listName = listName;
            _primitiveList = primitiveList;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            AppendBlockItemString(sb, 0);
            return sb.ToString();
        }

        public void AppendBlockItemString(StringBuilder builder, int indentLevel)
        {
            if (_block != null)
            {
                _block.ToBlockString(builder, indentLevel);
                return;
            }
            if (_dict != null)
            {
                string prefix = Block.GetIndentString(indentLevel);
                string[] kvps = new string[_dict.Count];
                int i = 0;
                foreach (KeyValuePair<string,string> kvp in _dict)
                {
                    // keys and values are quoted as other strings are
                    kvps[i++]= GetPrimitiveString(kvp.Key) + "=" + GetPrimitiveString(kvp.Value);
                }
                builder.Append(prefix).Append(_dictName).Append("(").Append(string.Join(",", kvps)).AppendLine(")");
                return;
            }
            if (_blockList != null)
            {
                string prefix = Block.GetIndentString(indentLevel);
                builder.AppendLine(prefix + "$begin '" + _listName + "'");
                foreach (Block subBlock in _blockList)
                {
                    subBlock.ToBlockString(builder, indentLevel + 1);
                }
                builder.AppendLine(prefix + "$end '" + _listName + "'");
                return;
            }

            if (_primitiveList != null)
            {
                builder.Append(_listName).Append("(");
                bool first = true;
                foreach (object o in _primitiveList)
                {
                    if (first)
                        first = false;
                    else
                        builder.Append(",");
                    builder.Append(GetPrimitiveString(o));
                }
                builder.AppendLine(")");
                return;
            }
            //else normal property with name and value
            string indentString = Block.GetIndentString(indentLevel);

            if (_val==null)
            {
                Logger.Log("BlockItem named " + _name + " has null value. Treating as empty string\n", 2, "AppendBlockItemString");
            }

            object value = (_val == null ? "" : _val);
            DoAppendPrimitiveValue(builder, indentString, _name, value);
        }

        private static void DoAppendPrimitiveValue(StringBuilder builder, string indentString, string name, object value)
        {
            Type type=value.GetType();
            if (type == typeof(bool))
            {
                string boolString = ((bool)value) ? "true" : "false";
                builder.AppendLine(indentString + name + "=" + boolString);
                return;
            }
            if (type == typeof(int) || type == typeof(Int64) || type == typeof(Int16) ||
                type == typeof(double) || type == typeof(Single))
            {
                builder.AppendLine(indentString + name + "=" + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                return;
            }

            //anything else gets treated as string; use ToString() on the value
            string valueString = value.ToString();
            valueString = valueString.Replace('\\', '/');
            valueString = valueString.Replace("'", "\\'");
            builder.AppendLine(indentString + name + "='" + valueString + "'");
        }

        private string GetPrimitiveString(object primitive)
        {
            Type type = primitive.GetType();
            if (type == typeof(bool))
            {
                return ((bool)primitive) ? "true" : "false";
            }
            if (type == typeof(int) || type == typeof(Int64) || type == typeof(Int16) ||
                type == typeof(double) || type == typeof(Single))
            {
                return Convert.ToString(primitive, System.Globalization.CultureInfo.InvariantCulture);
            }

            //anything else gets treated as string; use ToString() on the value
            string valueString = primitive.ToString();
            valueString = valueString.Replace('\\', '/');
            valueString = valueString.Replace("'", "\\'");
            return "'" + valueString + "'";
        }
    }
}
