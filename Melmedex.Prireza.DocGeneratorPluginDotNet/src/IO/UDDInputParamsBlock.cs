/*
 * Turns one UDDInputParams into a Block named "UDDInputParams" whose fields are filled by the
 * constructor through InjectFieldsInto. Name, Description and Type are always added; which fields
 * follow depends on Type.
 */
using System;

using Melmedex.Prireza.CoreDotNet.IO;
using Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Data;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.IO
{
    public class UDDInputParamsBlock : Block
    {
        private UDDInputParams m_InputParams;

        public UDDInputParamsBlock(UDDInputParams inputParams)
            : base("UDDInputParams")
        {
            // store the input parameter data
            m_InputParams = inputParams;

            // add fields to self
            InjectFieldsInto(this);
        }

        #region IDataBuilder Members

        public override void InjectFieldsInto(Block block)
        {
            // fields of the input parameter
            block.Add("Name", m_InputParams.Name);
            block.Add("Description", m_InputParams.Description);

            block.Add("Type", m_InputParams.Type);
            // Type matching is exact and case-sensitive: "Bool", "Number" and "Text" each add one
            // "Data" field from the matching typed property, while anything else, for example
            // "bool" or a null Type, falls to the else branch.
            if (m_InputParams.Type == "Bool")
            {
                block.Add("Data", m_InputParams.BoolData);
            }
            else if (m_InputParams.Type == "Number")
            {
                block.Add("Data", m_InputParams.DoubleData);
            }
            else if (m_InputParams.Type == "Text")
            {
                block.Add("Data", m_InputParams.TextData);
            }
            else
            {
                // Any other type gets no "Data" field; the four report fields are added instead.
                block.Add("ReportType", m_InputParams.ReportType);
                block.Add("SolutionName", m_InputParams.SolutionName);
                block.Add("DomainName", m_InputParams.DomainName);
                block.Add("Expression", m_InputParams.Expression);
            }
        }
        #endregion

        public UDDInputParams InputParams
        {
            get { return m_InputParams; }
        }
    }
}
