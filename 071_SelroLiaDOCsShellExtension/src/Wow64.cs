using System;

namespace SelroLia.DOCs.ShellExtension
{
	/// <summary>
	/// Bitness of the operating system, to choose the registry view that shows the native keys.
	/// </summary>
	public static class Wow64
	{
		public static bool Is64BitOperatingSystem => Environment.Is64BitOperatingSystem;
	}
}
