using System;
using System.Collections.Generic;

using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.CoreCOMScripting.Variant
{
    /// <summary>
    /// @brief Ochestration class around Block to instantiate a specific templated block.
    /// </summary>
    /// <remarks>
    /// Typically you would have to know the fields of the Block and create a Block manually:
    /// 
    /// Block block = new Block("Variant");
    /// block.Add("VariantValue", value);
    /// block.Add("VariantType", type);
    /// 
    /// Hiding the details in a single static factory method makes it easier to create and maintain
    /// a particular block type.
    /// </remarks>
    public class VariantBlock : Block
    {
        /// <summary>
        /// @brief Creates a simple variant.
        /// </summary>
        public static VariantBlock Simple(EVartype varType, string variantValue)
        {
            VariantBlock block = new VariantBlock();

            block._varType = varType;
            block._value = variantValue;

            // Have to re-inject the fields since we are setting these AFTER
            // we call base() in the ctor.
            block.InjectFieldsInto(block);

            return block;
        }

        /// <summary>
        /// @brief Convenience method to create a string variant.    
        /// </summary>
        public static VariantBlock String(string variantValue)
        {
            return Simple(EVartype.VT_BSTR, variantValue);
        }

        /// <summary>
        /// @brief Creates an array of variants.     
        /// </summary>
        public static VariantBlock VariantArray(List<VariantBlock> items)
        {
            VariantBlock block = new VariantBlock();

            block._varType = EVartype.VT_ARRAY | EVartype.VT_VARIANT;
            block._array = items;

            // Have to re-inject the fields since we are setting these AFTER
            // we call base() in the ctor.
            block.InjectFieldsInto(block);

            return block;
        }

        /// <summary>
        /// @brief Inject the internal variant data into the passed in block so it can be
        /// serialized and sent to the AEDT server.
        /// </summary>
        public override void InjectFieldsInto(Block block)
        {
            block.Add("VARTYPE", (int)_varType);
            block.Add("StringValue", _value == null ? "" : _value);
            if (_array != null)
                block.AddList("SafeArrayItems", _array);
        }

        /// <summary>
        /// @brief Get parameter variant type.
        /// </summary>
        public EVartype ParameterVartype
        {
            get { return _varType; }
        }

        /// <summary>
        /// @brief Get parameter value.
        /// </summary>
        public string ParameterValue
        {
            get { return _value; }
        }

        /// <summary>
        /// @brief Get the list array values we are currently holding.
        /// </summary>
        public List<VariantBlock> ArrayValues()
        {
            return _array;
        }

        /// <summary>
        /// @brief Blank construction is not permitted.
        /// </summary>
        private VariantBlock()
            :
        base("Variant")
        {
        }
        
        /// <summary>
        /// @brief The variant type is named _varType since there is a 
        /// Vartype enumerated alias named EVartype.
        /// </summary>
        private EVartype _varType = EVartype.VT_NULL;

        /// <summary>
        /// @brief The string representation of the parsed string.
        /// </summary>
        ///
        /// If the variant type is an array, then this value will be empty.
        private string _value = "";

        /// <summary>
        /// @brief List of parsed array items. 
        /// </summary>
        ///
        /// If the variant type is an array, this list represents the items of the array.
        private List<VariantBlock> _array;
    }
}
