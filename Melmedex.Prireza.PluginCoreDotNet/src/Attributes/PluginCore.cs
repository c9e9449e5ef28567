using System;
using System.Security;


namespace Melmedex.Prireza.PluginCoreDotNet.Attributes
{
	/// <summary>
	/// Marks a class as a Plugin
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute()
        { }
    }
}

namespace Melmedex.Prireza.PluginCoreDotNet
{
	/// <summary>
	/// This class manages the AppDomain for the context of a plugin.
	/// </summary>
    public class DomainManager : System.AppDomainManager
    {
        public DomainManager()
        {
            PluginMain.Init("");
        }

		public override void InitializeNewDomain(AppDomainSetup appDomainInfo)
		{
			this.InitializationFlags = System.AppDomainManagerInitializationOptions.RegisterWithHost;
			base.InitializeNewDomain(appDomainInfo);
		}
    }
}
