using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.CoreCOMScripting.Variant
{
    /// <summary>
    /// Represents a parameter to an invoked dispatch function.
    /// </summary>
    public class DispatchInvokeParamBlock : Block
    {
        private VariantBlock _varBlock = null;
        private string _name = "";

        /// <summary>
        /// @brief Constructs a param block injecting the name and variant block.
        /// </summary>
        public DispatchInvokeParamBlock(string paramName, VariantBlock varBlock)
            :
            base("DispatchCallParameter")
        {
            _name = paramName;
            _varBlock = varBlock;
            InjectFieldsInto(this);
        }

        /// <summary>
        /// @brief Inject the param name and _varBlock members into the dest block.
        /// </summary>
        public override void InjectFieldsInto(Block block)
        {
            block.Add("Name", _name);
            block.Add(_varBlock);
        }

        /// <summary>
        /// @brief Return the Name.
        /// </summary>
        public string ParameterName
        {
            get { return _name; }
        }

        /// <summary>
        /// @brief Return the Variant that represents the variant block marshalled data.
        /// </summary>
        public VariantBlock ParameterValue
        {
            get { return _varBlock; }
        }
    }
}
