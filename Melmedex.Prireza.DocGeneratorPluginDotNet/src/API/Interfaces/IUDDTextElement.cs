/*
 * Declares a text node that is also an element and can take a colour.
 */
using System;

namespace Melmedex.Prireza.DocGeneratorPluginDotNet.DocGenerator.API.Interfaces
{
    public interface IUDDTextElement : IUDDElement, IUDDText, IUDDBase
    {
        void SetColor(String color);
    }
}
