/*
 * Turns a QuantityInfo into a Block named "ValState" that carries its parameter type and full unit
 * type as fields, filled in once by the constructor.
 */
using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.IO
{
    public class QuantityInfoBlock : Block
    {
        private QuantityInfo m_QuantityInfo;

        public QuantityInfoBlock(QuantityInfo quantityInfo)
            : base("ValState")
        {
            m_QuantityInfo = quantityInfo;

            // add fields to self
            InjectFieldsInto(this);
        }

        /// <summary>
        /// Adds to any given block, not only this one, so the same two fields can also be copied
        /// into another block.
        /// </summary>
        public override void InjectFieldsInto(Block block)
        {
            // fields of the variable
            block.Add("ParamType", m_QuantityInfo.ParamType);
            block.Add("FullUnitType", m_QuantityInfo.FullUnitType);
        }

        public QuantityInfo QuantityInfo
        {
        	get { return m_QuantityInfo; }
        }
    }
}
