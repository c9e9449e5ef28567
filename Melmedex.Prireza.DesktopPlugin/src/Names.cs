/*
 * Global variable names under which script scopes bind the desktop object, the application object
 * and the COM scope id.
 */
using System;

namespace Melmedex.Prireza.DesktopPlugin
{
	internal class Names
	{
		public const String kDefaultODesktopName = "oDesktop";
		public const String kDefaultOAppName = "oPrirezaApplication";
		public const String kScopeID = "_scopeID";
	}
}
