/*
 * A contract that executes a string-marshalled call and returns success with an XML response.
 */
using System.Xml;

namespace Melmedex.Prireza.CoreCOMScripting.Communication
{
	public interface ICallMarshalMechanism
	{
		bool Execute(string marshalledArgument, out XmlNode marshalledResponse);
	}
}
