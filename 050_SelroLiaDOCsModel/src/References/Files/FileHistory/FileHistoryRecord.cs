using System;
using SelroLia.DOCs.Model.Internal.Loaders;

namespace SelroLia.DOCs.Model.References.Files.FileHistory
{
	/// <summary>
	/// Одна запись журнала загрузок файлов, построенная из строки таблицы сервера.
	/// </summary>
	public sealed class FileHistoryRecord
	{
		internal FileHistoryRecord(FileHistoryMapping table, int row)
		{
			if (table == null)
				throw new ArgumentNullException(nameof(table));

			EventId = table.GetEventId(row);
			FileGuid = table.GetFileGuid(row);
			File = table.GetFile(row);
			ClientView = table.GetClientView(row);
			Timestamp = table.GetTimestamp(row);
			UserId = table.GetUserId(row);
			HostName = table.GetHostName(row);
			ClientAddress = table.GetClientAddress(row);
			LocalPath = table.GetLocalPath(row);
			FileName = table.GetFileName(row);
		}

		public long EventId { get; }

		public Guid FileGuid { get; }

		/// <summary>
		/// Файл: путь загрузки из описания события, иначе файловый ключ или файл записи.
		/// </summary>
		public string File { get; }

		public string ClientView { get; }

		public DateTime Timestamp { get; }

		public int UserId { get; }

		public string HostName { get; }

		public string ClientAddress { get; }

		public string LocalPath { get; }

		public string FileName { get; }
	}
}
