namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	/// <summary>
	/// Accepts only the file download log fields listed below.
	/// </summary>
	internal sealed class FilesDownloadLogFilter : CommonDataLogFilter
	{
		public static readonly FilesDownloadLogFilter Instance = new FilesDownloadLogFilter();

		private FilesDownloadLogFilter()
		{
			_fields.Add("FileId");
			_fields.Add("Timestamp");
			_fields.Add("HostId");
			_fields.Add("UserId");
			_fields.Add("ClientAddress");
			_fields.Add("LocalPath");
			_fields.Add("FileName");
		}
	}
}
