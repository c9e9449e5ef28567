using System;

namespace Melmedex.Prireza.CoreDotNet.Services
{
    /// <summary>
    /// Central user messaging service. Writes to standard error until an implementation is set.
    /// </summary>
    public static class UserMessager
    {
        private static IUserMessager _impl = null;

        /// <summary>
        /// Sets the messager that all later messages go to.
        /// </summary>
        public static void SetMessagerImpl(IUserMessager impl)
        {
            _impl = impl;
        }

        public static void AddErrorMessage(String msg)
        {
            if (_impl != null)
                _impl.AddErrorMessage(msg);
            else
                Console.Error.WriteLine("[error] " + msg);
        }

        public static void AddErrorMessage(Exception e, String source)
        {
            AddErrorMessage(e.Message + " ---- " + source);
            Logger.Log(e, source);
        }
    }
}
