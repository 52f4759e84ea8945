namespace SelroLia.DOCs.FileServerConfig
{
	using System;
	using System.Diagnostics;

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
	}
}
