using System;
using Melmedex.Prireza.CoreDotNet.Services;

namespace Melmedex.Prireza.CoreDotNet.IO
{
    /// <summary>
    /// DirectBuild's block I/O scheme allows scripts to directly consume attribute values within a block by name.
    /// This class provides extensions to the <see cref="Melmedex.Prireza.CoreDotNet.IO.Block">Block I/O scheme</see>
    /// supporting DirectBuild.
    /// </summary>
	/// <remarks> 
	/// Implementation notes:
	/// 
	/// To override the <see cref="InjectFieldsInto">InjectFieldsInto method</see>, the subclass first needs to call the base class's
	/// <see cref="InjectFieldsInto">InjectFieldsInto method</see> first to take advantage of the ready-made functionality and then make any additional changes, e.g.,
	///  
	/// <code>
	/// public override void InjectFieldsInto( Block block ) {
	///     base.InjectFieldsInto( block ); // import base fields
	///     // Additional modification code here
	/// }
	/// </code>
	/// </remarks>
	public class DirectBuildBlock : Melmedex.Prireza.CoreDotNet.IO.Block
	{
		/// <summary>
		/// Constructs a DirectBuild Block basic structure
		/// </summary>
		/// <param name="blockName">The type ("name of the block") of the block to construct</param>
		public DirectBuildBlock(String blockName) : base( blockName ) {
		}
		
		/// <summary>
		/// Injects fields into a child class's specific block definition; this base implementation adds none.
		/// </summary>
		/// <param name="block">A child class's block object into which to inject DirectBuild's operational logic</param>
		public override void InjectFieldsInto( Melmedex.Prireza.CoreDotNet.IO.Block block ) {
		}
	}
}
