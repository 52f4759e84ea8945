namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Column names of the FilesHistory table. Code that builds or reads this table looks the
	/// columns up by these strings, so renaming one changes the shape of the table.
	/// </summary>
	public static class FileHistoryContract
	{
		/// <summary>
		/// Table name.
		/// </summary>
		public static readonly string TableName = "FilesHistory";
		
		/// <summary>
		/// Event Id column.
		/// </summary>
		public static readonly string EventIdColumn = "EventId";
		
		/// <summary>
		/// File column.
		/// </summary>
		public static readonly string FileColumn = "File";
		
		/// <summary>
		/// Client view id column.
		/// </summary>
		public static readonly string ClientViewColumn = "ClientView";
		
		/// <summary>
		/// Time column.
		/// </summary>
		public static readonly string TimestampColumn = "Timestamp";
		
		/// <summary>
		/// File Guid column.
		/// </summary>
		public static readonly string FileGuidColumn = "FileGuid";

		/// <summary>
		/// User Id (ComUserAcctId).
		/// </summary>
		public static readonly string UserIdColumn = "UserId";
		
		/// <summary>
		/// Host name column.
		/// </summary>
		public static readonly string HostNameColumn = "HostName";
		
		/// <summary>
		/// User name (ComUsers.NAME)
		/// </summary>
		public static readonly string UserNameColumn = "UserName";

		/// <summary>
		/// Файловый ключ.
		/// </summary>
		public static readonly string FileKeyColumn = "FileKey";

		/// <summary>
		/// Описание.
		/// </summary>
		public static readonly string Description = "Description";

		/// <summary>
		/// Компьютер и адрес.
		/// </summary>
		public static readonly string ClientAddressColumn = "ClientAddress";

		/// <summary>
		/// Системный локальный путь.
		/// </summary>
		public static readonly string LocalPathColumn = "LocalPath";

		/// <summary>
		/// Файл в строковом представлении с локальным путём.
		/// </summary>
		public static readonly string FileNameColumn = "FileName";

	}
}
