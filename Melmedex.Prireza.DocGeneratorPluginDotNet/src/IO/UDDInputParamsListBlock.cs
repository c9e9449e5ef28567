/*
 * Builds one UDDInputParamsBlock per input parameter, in the order of the given list, and exposes
 * them as a single list field of a block named "UDDInputParamsList".
 */
using System.Collections.Generic;

using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.IO
{
    public class UDDInputParamsListBlock : Block
    {
        private List<UDDInputParamsBlock> m_InputList;

        public UDDInputParamsListBlock(List<UDDInputParams> theList)
            : base("UDDInputParamsList")
        {
            // create the list of input parameter blocks
            m_InputList = new List<UDDInputParamsBlock>();
            UDDInputParamsBlock inputParamsBlock;
            // An empty list yields an empty list field; a null list throws here, because foreach
            // dereferences it.
            foreach (UDDInputParams ip in theList)
            {
                //create an input parameter block
                inputParamsBlock = new UDDInputParamsBlock(ip);
                m_InputList.Add(inputParamsBlock);
            }

            // add fields to self
            InjectFieldsInto(this);
        }

        #region IDataBuilder Members

        public override void InjectFieldsInto(Block block)
        {
            // The list field uses the same name as the block itself.
            block.AddList<UDDInputParamsBlock>("UDDInputParamsList", m_InputList);
        }

        #endregion
    }
}
