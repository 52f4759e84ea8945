namespace SelroLia.DOCs.FileServerConfig
{
	using System;
	using System.Diagnostics;
	using System.Reflection;

	using SelroLia.DOCs.Common.Helpers.Configuration;

	/// <summary>
	/// Full-text search settings of the file server: the size limit for indexing file contents.
	/// Kept apart from the application server's FullTextSearchOptions.
	/// </summary>
	[DebuggerDisplay("FileFullTextSearchOptions: HttpMaxContentLength={HttpMaxContentLength}")]
	public static class FileFullTextSearchOptions
	{
		/// <summary>
		/// Default limit on the request body sent to the full-text search server, MB.
		/// </summary>
		private const int HttpMaxContentLengthDefault = 100;

		private static int _httpMaxContentLength = HttpMaxContentLengthDefault;

		/// <summary>
		/// Limit on the request body sent to the full-text search server when indexing files, MB.
		/// Configured by the "FileFullTextSearchHttpMaxContentLength" application setting.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">The value is not positive.</exception>
		public static int HttpMaxContentLength
		{
			get => _httpMaxContentLength;
			set
			{
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}

				_httpMaxContentLength = value;
			}
		}

		/// <summary>
		/// Reads the settings from the application configuration of the given assembly (the entry
		/// assembly when null).
		/// </summary>
		public static void InitFromAppConfiguration(Assembly assembly = null)
		{
			var configManager = new ConfigurationManagerHelper(assembly);

			HttpMaxContentLength = configManager.GetInt32Setting("FileFullTextSearchHttpMaxContentLength", HttpMaxContentLengthDefault);
		}
	}
}
