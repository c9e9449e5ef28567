/*
 * Exception for a value that cannot be mapped to a simple COM type; it keeps the offending object.
 */
using System;

namespace Melmedex.Prireza.CoreCOMScripting.Exceptions
{
  internal class SimpleCOMTypeMappingException : Exception
  {
    private object m_unmappableObj;

    public SimpleCOMTypeMappingException(object obj)
      : base("Unable to map \"" + obj.ToString() + "\" to a simple COM type")
    {
      m_unmappableObj = obj;
    }
  }
}
