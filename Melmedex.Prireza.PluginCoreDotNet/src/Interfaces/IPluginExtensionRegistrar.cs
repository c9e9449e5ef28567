using System;

namespace Melmedex.Prireza.PluginCoreDotNet.Interfaces 
{
	/// <summary>
    /// The interface used by a plugin evaluator to call a plugin callback method in order to register a plugin extension with the plugin core.
	/// </summary>
	public interface IPluginExtensionRegistrar {
	
		/// <summary>
        /// Registers a <see cref="IPluginExtension">plugin extension</see> for a file path.
		/// </summary>
		/// <param name="fPath">A file path to the assembly or content being registered.</param>
		/// <param name="extension">A <see cref="IPluginExtension">plugin extension</see> to register.</param>
		/// <remarks>
		/// This routine is later called by the plugin evaluator and ensures that evaluated plugin extensions are available
		/// as a complete set in the plugin core.  The registration operation is intended to be called serially with a path to
		/// a script file and an <see cref="IPluginExtension">plugin extension</see> object as arguments.
		/// </remarks>
        void RegisterPluginExtension( String fPath, IPluginExtension extension );

		/// <summary>
        /// Retrieves the corresponding <see cref="IPluginExtension">plugin extension</see> for a registered plugin file path if such file path is registered with the plugin registrar instance.
		/// </summary>
        /// <param name="fPath">A file path string (usually a plugin extension file) to retrieve data for.</param>
        /// <param name="extension">The registered <see cref="IPluginExtension">plugin extension</see> corresponding to fPath in the out param if found, otherwise undefined.</param>
		/// <returns>True iff the query operation is successful</returns>
        Boolean GetPluginExtensionForFile( String fPath, out IPluginExtension extension );

		/// <summary>
        /// Retrieves the corresponding full file path for a <see cref="IPluginExtension">plugin extension</see>.
		/// </summary>
        /// <param name="extension">A registered <see cref="IPluginExtension">plugin extension</see> object to retrieve data for.</param>
		/// <param name="fPath">A string containing the full file path of a registered <see cref="IPluginExtension">plugin extension</see> file in the out param if found, or undefined if not registered.</param>
        /// <returns>True iff the query operation is successful</returns>
		Boolean GetFileForPluginExtension( IPluginExtension extension, out String fPath );

	}
}
