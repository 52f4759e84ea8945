// Stand-in for the XtraReports settings 087 sets before it loads a layout: the layout
// deserialization switch, the trusted assemblies and the script permissions. They are kept; the
// stand-in runs no report scripts.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace DevExpress.XtraReports.Configuration
{
	public class Settings
	{
		public static Settings Default { get; } = new Settings();

		public bool AllowCodeDomLayoutDeserialization { get; set; }
	}
}

namespace DevExpress.Utils
{
	public static class DeserializationSettings
	{
		private static readonly List<Assembly> TrustedAssemblies = new List<Assembly>();

		public static void RegisterTrustedAssembly(Assembly assembly)
		{
			if (assembly != null && !TrustedAssemblies.Contains(assembly))
			{
				TrustedAssemblies.Add(assembly);
			}
		}

		public static bool IsTrusted(Assembly assembly) => TrustedAssemblies.Contains(assembly);
	}
}

namespace DevExpress.XtraReports.Security
{
	public enum ExecutionMode
	{
		Deny,
		Restricted,
		Unrestricted,
	}

	public class ScriptPermissionManager
	{
		public ScriptPermissionManager(ExecutionMode executionMode)
		{
			ExecutionMode = executionMode;
		}

		public static ScriptPermissionManager GlobalInstance { get; set; } = new ScriptPermissionManager(ExecutionMode.Restricted);

		public ExecutionMode ExecutionMode { get; }
	}
}

// Namespaces 087 imports; none of their types is called (a namespace with no type is not kept in
// the assembly, so each holds a marker).
namespace DevExpress.XtraPrinting.Native
{
	internal static class NamespaceMarker
	{
	}
}

namespace DevExpress.XtraReports.Native
{
	internal static class NamespaceMarker
	{
	}
}
