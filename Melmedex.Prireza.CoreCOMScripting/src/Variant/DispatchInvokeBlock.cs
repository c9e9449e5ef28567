/*
 * Packs a dispatch method name and its parameter blocks into a Block named DispatchInvokeCall,
 * writing its fields into itself during construction.
 */
using System.Collections.Generic;
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.CoreCOMScripting.Variant
{
	internal class DispatchInvokeBlock : Block
	{
		private string _funcName = "";

		private List<DispatchInvokeParamBlock> _params = new List<DispatchInvokeParamBlock>();

		public string FunctionName => _funcName;

		public List<DispatchInvokeParamBlock> FunctionParameters => _params;

		public DispatchInvokeBlock(string funcName, List<DispatchInvokeParamBlock> funcParams) : base("DispatchInvokeCall")
		{
			_funcName = funcName;
			_params = funcParams;
			InjectFieldsInto(this);
		}

		public override void InjectFieldsInto(Block block)
		{
			block.Add("FunctionName", _funcName);
			// A null or empty parameter list adds no FunctionParameters entry, so a call with no
			// arguments carries only FunctionName.
			if (_params != null && _params.Count > 0)
			{
				block.AddList("FunctionParameters", _params);
			}
		}
	}
}
