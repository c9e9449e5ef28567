/*
 * Callback contract with a single method that prints a string.
 */
using System;

namespace Melmedex.Prireza.DesktopPlugin.Shell
{
    public interface IFontContext {
        void print(String str);
    }
}
