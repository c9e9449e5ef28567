using System;
using Melmedex.Prireza.CoreDotNet.Services;

namespace Melmedex.Prireza.PluginCoreDotNet
{
    /// <summary>
    /// A messager that directly calls unmanaged code to forward messages to the core message callback.
    /// </summary>
    class DirectUserMessager : IUserMessager
    {
        #region UserMessager Members

        public void AddErrorMessage(String msg)
        {
            NGCoreApiDllInterfacer.AddMessage(msg, 1, 3);
        }

        public void AddWarningMessage(String msg)
        {
            NGCoreApiDllInterfacer.AddMessage(msg, 0, 3);
        }

        public void AddInfoMessage(String msg)
        {
            NGCoreApiDllInterfacer.AddMessage(msg, 2, 3);
        }

        public void AddFatalMessage(String msg)
        {
            NGCoreApiDllInterfacer.AddMessage(msg, 4, 3);
        }

        #endregion

    }
}
