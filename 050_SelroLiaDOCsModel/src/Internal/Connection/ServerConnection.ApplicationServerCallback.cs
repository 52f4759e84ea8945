using System;
using System.ServiceModel;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.DataExchange;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Utils;
using Type = System.Type;

namespace SelroLia.DOCs.Model.Internal.Connection
{
	/// <summary>
	/// Multiple concurrency without a synchronization context means the server can call these
	/// methods at the same time on pool threads, never on the UI thread, so every target has to be
	/// thread-safe. The unlimited object graph size lets large data parts be deserialized.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, MaxItemsInObjectGraph = Int32.MaxValue)]
	internal sealed class ApplicationServerCallback : IApplicationServerCallback
	{
		private readonly ServerConnection _connection;

		/// <summary>
		/// Создает экземпляр класса обратного вызова для сервера.
		/// </summary>
		/// <param name="connection"></param>
		public ApplicationServerCallback(ServerConnection connection)
		{
			_connection = connection ?? throw new ArgumentNullException(nameof(connection));
			// The delegates are stored once so that each Begin/End pair calls BeginInvoke and
			// EndInvoke on the same delegate instance, as the asynchronous delegate pattern
			// requires.
			_exportPartDelegate = ExportProcessor.ExportPartCallback;
			_importPartDelegate = ImportProcessor.ImportPartCallback;
		}

		/// <summary>
		/// Чтение от сервера файла импорта.
		/// </summary>
		/// <param name="handle">Handle стрима импортируемого файла.</param>
		/// <param name="count">Количество читаемых байт.</param>
		public byte[] ReadImportStream(IntPtr handle, Int32 count)
		{
			return ImportProcessor.ReadImportStream(handle, count);
		}

		public void Notify(Int32 watcherId, NotificationType type, Int32 referenceId, Int32 objectId, ChangeType changeType, Int32 clientView)
		{
			_connection.EventWatcher.DoCallback(watcherId, type, referenceId, objectId, changeType, clientView);
		}

		/// <summary>
		/// Метод, вызываемый сервером для передачи результата.
		/// </summary>
		/// <param name="requestGuid">GUID запроса.</param>
		/// <param name="index">Номер куска результата.</param>
		/// <param name="part">Данные.</param>
		public void ReceiveObjectsPart(Guid requestGuid, Int32 index, DynamicDataSet part)
		{
			// The data part is matched to its pending load by requestGuid. Index gives the
			// position of the part, so parts can arrive out of order.
			LoaderConverter<DynamicDataSet>.Process(requestGuid, index, part, true);
		}
		#region Экспорт

		private readonly Func<ExportPartMessage, Boolean> _exportPartDelegate;

		/// <summary>
		/// The server's asynchronous call pattern is served by running ExportPartCallback on the
		/// thread pool. EndExportPart rethrows any exception it raised.
		/// </summary>
		public IAsyncResult BeginExportPart(ExportPartMessage message, AsyncCallback callback, Object state)
		{
			return _exportPartDelegate.BeginInvoke(message, callback, state);
		}

		public bool EndExportPart(IAsyncResult result)
		{
			return _exportPartDelegate.EndInvoke(result);
		}
		#endregion

		#region Импорт
		private readonly Func<ImportPartMessage, Boolean> _importPartDelegate;

		/// <summary>
		/// Порция объектов для импорта.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="callback"></param>
		/// <param name="state"></param>
		public IAsyncResult BeginImportPart(ImportPartMessage message, AsyncCallback callback, Object state)
		{
			return _importPartDelegate.BeginInvoke(message, callback, state);
		}

		public bool EndImportPart(IAsyncResult result)
		{
			return _importPartDelegate.EndInvoke(result);
		}
		#endregion
	}
}
