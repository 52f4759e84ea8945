/*
 * Returns a readable description of a file extension. On Windows it comes from the registry; on
 * other platforms it is just the extension without its dot.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Common.Helpers
{
	public class FileExtensionHelper
	{
		public static string GetDescription(string fileExtension)
		{
			// Strips every leading dot, so ".txt", "txt" and "..txt" all become "txt".
			fileExtension = fileExtension.TrimStart('.');

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return GetDescriptionFromRegistry(fileExtension);
			}

			return fileExtension;
		}

		/// <summary>
		/// Lookup order in HKEY_CLASSES_ROOT: first the default value of "&lt;ext&gt;file" (for
		/// "txt", the key "txtfile"). Then each value name under ".&lt;ext&gt;\OpenWithProgids" is
		/// read as a key name, and the first one with a non-empty default value wins. If none
		/// match, the bare extension is returned.
		/// </summary>
		private static string GetDescriptionFromRegistry(string fileExtension)
		{
			string ReadDefaultValue(string regKey)
			{
				using (var key = Registry.ClassesRoot.OpenSubKey(regKey, false))
				{
					return key?.GetValue("") as string;
				}
			}

			string result = ReadDefaultValue(fileExtension + "file");

			if (!string.IsNullOrEmpty(result))
			{
				return result;
			}

			using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("." + fileExtension, false))
			{
				if (key == null)
				{
					return fileExtension;
				}

				using (var keyWithProgids = key.OpenSubKey("OpenWithProgids"))
				{
					if (keyWithProgids == null)
					{
						return fileExtension;
					}

					var valueNames = keyWithProgids.GetValueNames();
					if (valueNames == null || valueNames.Length == 0)
					{
						return fileExtension;
					}

					foreach (string valueName in valueNames)
					{
						result = ReadDefaultValue(valueName);

						if (!string.IsNullOrEmpty(result))
						{
							return result;
						}
					}
				}
			}

			return fileExtension;
		}
	}
}
