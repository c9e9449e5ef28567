/*
 * A handle-based contract for COM IDispatch access: each object call takes a scope ID, as returned
 * by CreateNewCOMObjectScope, plus an integer dispatch handle.
 */
using Melmedex.Prireza.CoreDotNet.IO;

namespace Melmedex.Prireza.CoreCOMScripting.Communication
{
	public interface ICOMProxyAPI
	{
		int CreateNewCOMObjectScope();

		void ReleaseCOMObjectScope(int scopeID);

		/// <summary>
		/// Maps a raw dispatch pointer to an integer handle inside the given scope.
		/// </summary>
		int GetHandleForIDispatch(int scopeID, ulong dispatchPtr, bool addRef);

		int GetIDispatchForProgID(int scopeID, string progID);

		void AddRef(int scopeID, int IDispatchID);

		void ReleaseIDispatch(int scopeID, int IDispatchID);

		bool GetIDispatchDefinition(int scopeID, int iDispatchID, out string dispatchInfoXML);

		bool InvokeIDispatchMethod(int scopeID, int iDispatchID, Block callBlock, out string responseXML);
	}
}
