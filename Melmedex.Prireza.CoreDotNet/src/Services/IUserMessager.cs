using System;

namespace Melmedex.Prireza.CoreDotNet.Services
{
    /// <summary>
    /// A sink for messages shown to the user, which the central <see cref="UserMessager"/> forwards to.
    /// </summary>
    public interface IUserMessager
    {
        void AddErrorMessage(String msg);

        void AddWarningMessage(String msg);

        void AddInfoMessage(String msg);

        void AddFatalMessage(String msg);
    }
}
