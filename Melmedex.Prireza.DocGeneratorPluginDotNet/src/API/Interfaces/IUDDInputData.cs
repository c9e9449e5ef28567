/*
 * Declares the name and type strings shared by every input value.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDInputData
    {
        string Name();
        string Type();
    }
}
