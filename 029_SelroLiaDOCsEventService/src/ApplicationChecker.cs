using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.EventService
{
	/// <summary>
	/// The answer of ApplicationChecker: whether the application's assembly uses user-interface
	/// assemblies, and the message that says which.
	/// </summary>
	[Serializable]
	internal sealed class UiAssembliesCheckResult
	{
		public bool HasUiAssemblies { get; set; }

		public string AddInfo { get; set; }
	}

	/// <summary>
	/// Looks at an application's assembly in the domain it is created in (the event service makes
	/// a domain for it, unloaded afterwards): an application that references Windows Forms or WPF
	/// assemblies is not loaded by a service, which has no desktop.
	/// </summary>
	internal sealed class ApplicationChecker : MarshalByRefObject
	{
		private static readonly string[] UiAssemblies =
		{
			"System.Windows.Forms", "PresentationCore", "PresentationFramework", "WindowsBase", "System.Xaml",
		};

		public UiAssembliesCheckResult HasUiAssemblies(string applicationName, string assemblyPath)
		{
			// An application whose assembly is not on this machine is left to the loader, which
			// reports it.
			if (String.IsNullOrEmpty(assemblyPath) || !File.Exists(assemblyPath))
				return new UiAssembliesCheckResult();

			string[] used = Assembly.LoadFrom(assemblyPath).GetReferencedAssemblies()
				.Select(name => name.Name)
				.Where(name => UiAssemblies.Contains(name, StringComparer.OrdinalIgnoreCase))
				.ToArray();

			return new UiAssembliesCheckResult
			{
				HasUiAssemblies = used.Length > 0,
				AddInfo = used.Length > 0 ? $"Application '{applicationName}' is not loaded: it uses the user-interface assemblies {String.Join(", ", used)}" : null,
			};
		}
	}
}
