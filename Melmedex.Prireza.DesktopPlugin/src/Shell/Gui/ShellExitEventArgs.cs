/*
 * An EventArgs subclass with no data; the event type alone carries meaning.
 */
using System;

namespace Melmedex.Prireza.DesktopPlugin.Shell.Gui
{
    public class ShellExitEventArgs : EventArgs
    {
        public ShellExitEventArgs()
        {
        }
    }
}
