/*
 * Wraps a QuantityInfo in a block tagged "ValState". Its ParamType and FullUnitType are copied
 * into the block as named fields during construction, and the wrapped object can still be read
 * through the quantityInfo property.
 */
using Melmedex.Prireza.ModulePluginDotNet.UDO.API.Data;
using Melmedex.Prireza.CoreDotNet;
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.ModulePluginDotNet.UDO.IO
{
    public class QuantityInfoBlock : Block
    {
		QuantityInfo m_quantityInfo;

        public QuantityInfoBlock( QuantityInfo quantityInfo )
			: base ( "ValState" )
        {
            m_quantityInfo = quantityInfo;
            InjectFieldsInto( this );
        }

		
		public QuantityInfo quantityInfo
		{
			get { return m_quantityInfo; }
		}

		#region Protected Methods

		public override void InjectFieldsInto(Block block)
		{
			block.Add("ParamType", m_quantityInfo.ParamType);
			block.Add("FullUnitType", m_quantityInfo.FullUnitType);
		}

		#endregion
    }
}
