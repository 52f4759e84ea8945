namespace SelroLia.DOCs.Database.ServerOsPlatform
{
	/// <summary>
	/// File system rules of the operating system the database server runs on.
	/// </summary>
	public static class DatabaseServerFileSystem
	{
		/// <summary>
		/// '/' on Linux, macOS, Solaris and AIX; '\' on Windows and any other system.
		/// </summary>
		public static char DirectorySeparatorChar(DatabaseServerRunningOS os)
		{
			switch (os)
			{
				case DatabaseServerRunningOS.Linux:
				case DatabaseServerRunningOS.MacOs:
				case DatabaseServerRunningOS.Solaris:
				case DatabaseServerRunningOS.Aix:
					return '/';
				default:
					return '\\';
			}
		}
	}
}
