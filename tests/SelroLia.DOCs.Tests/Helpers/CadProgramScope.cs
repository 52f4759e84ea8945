using System;
using System.IO;
using Microsoft.Win32;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Tests.Helpers
{
	/// <summary>
	/// The user's choice of a CAD installation folder (the setting 081's <c>APILoader</c> reads
	/// first, in the product's registry key of the current user: Mono keeps it in a file), set to
	/// the tests' folder, where the CAD API stand-in is; removed on dispose.
	/// </summary>
	public sealed class CadProgramScope : IDisposable
	{
		private static readonly String OptionsKey = ProductConfiguration.RegistryKey + @"\Options";

		public CadProgramScope()
		{
			using (var key = Registry.CurrentUser.CreateSubKey(OptionsKey))
				key.SetValue("CADFilePreviewerPath", Path.GetDirectoryName(typeof(SelroLia.Application).Assembly.Location));
		}

		public void Dispose()
		{
			using (var key = Registry.CurrentUser.OpenSubKey(OptionsKey, true))
				key?.DeleteValue("CADFilePreviewerPath", false);
		}
	}
}
