using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.WCF.Communication {
	/// <summary>
	/// Класс чтения сообщений клиента.
	/// </summary>
	/// <typeparam name="TRequest">Тип сообщения.</typeparam>
	public sealed class WcfRequestReader<TRequest> : RequestReader<TRequest>,IWcfRequestReader {
		/// <summary>
		/// Крайний срок ожидания ответа сервера.
		/// </summary>
		readonly DateTime _deadline;
		/// <summary>
		/// Очередь данных.
		/// </summary>
		readonly Dictionary<int,TransferData<TRequest>> _parts = new Dictionary<int,TransferData<TRequest>>();
		/// <summary>
		/// Сервер.
		/// </summary>
		readonly IWcfServer _server;
		/// <summary>
		/// Индекс текущей части.
		/// </summary>
		int _currentPartIndex;
		/// <summary>
		/// Количество частей в сообщении.
		/// </summary>
		int _partCount=-1;

		/// <summary>
		/// Инициализирует экземпляр <see cref="WcfRequestReader{TRequest}"/>.
		/// </summary>
		/// <param name="requestId">Идентифкатор запроса.</param>
		/// <param name="server">Сервер.</param>
		public WcfRequestReader(Guid requestId,
								IWcfServer server){
			RequestId=requestId;

			// Without a server there is nothing to receive, so the part count is fixed at zero and
			// MoveNextAsync returns false at once.
			if(server is null)
				_partCount=0;
			else {
				_server=server;
				// Requires a current OperationContext. A positive timeout is capped at
				// WcfUtils.MaxRequestReaderTimeout, while a zero or negative timeout is used as it
				// is.
				TimeSpan timeout=OperationContext.Current.Channel.OperationTimeout;
				if(timeout.Ticks > 0 && timeout > WcfUtils.MaxRequestReaderTimeout)
					timeout=WcfUtils.MaxRequestReaderTimeout;
				_deadline=DateTime.UtcNow.Add(timeout);
			}
		}

		/// <summary>
		/// The finalizer unregisters the reader from the server, so a reader that was never
		/// explicitly released still leaves the server's table.
		/// </summary>
		~WcfRequestReader(){
			_server?.RemoveReader(RequestId);
		}

		/// <summary>
		/// Идентифкатор запроса.
		/// </summary>
		public Guid RequestId{ get; }

		/// <returns>Признак истечения срока ожидания.</returns>
		public bool IsExpired()=>DateTime.UtcNow > _deadline;

		/// <summary>
		/// Перейти к следующей порции данных.
		/// </summary>
		/// <returns>Таск перехода к следующей порции данных.</returns>
		public override async ValueTask<bool> MoveNextAsync(){
			if(_partCount==0)
				return false;

			// The loop polls every 30 ms until the next part arrives in order, the completion
			// count is reached, the request is cancelled or the deadline passes.
			for(;;){
				if(_server.IsCancelled(RequestId))
					throw new OperationCanceledException();

				if(IsExpired())
					throw new TimeoutException();

				lock(_parts){
					// While the count is still unknown (-1) this never matches, so the reader
					// keeps waiting for Complete.
					if(_partCount==_currentPartIndex){
						Current=default;
						return false;
					}

					// Parts may arrive out of order. Only the part at the current index is
					// returned, and later parts wait in the dictionary.
					if(_parts.TryGetValue(_currentPartIndex,out TransferData<TRequest> data) && data is not null){
						_currentPartIndex++;
						Current=data.Data;
						return true;
					}
				}

				await Task.Delay(30).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Добавить порцию данных.
		/// </summary>
		/// <typeparam name="T">Тип данных.</typeparam>
		/// <param name="partIndex">Индекс порции.</param>
		/// <param name="response">Данные.</param>
		public void AppendPart<T>(int partIndex,T response){
			lock(_parts){
				// Negative indexes are dropped. Once the count is known, indexes at or beyond it
				// are also dropped. A repeated index overwrites the earlier part.
				if(partIndex < 0 || (_partCount > -1 && partIndex >= _partCount))
					return;

				_parts[partIndex]=new TransferData<TRequest>(response);
			}
		}

		/// <summary>
		/// Сигнализирует о завершении запроса.
		/// </summary>
		/// <param name="partCount">Количество частей.</param>
		public void Complete(int partCount){
			// A negative count is treated as zero, which ends reading at the next check.
			lock(_parts)
				_partCount=partCount > -1 ? partCount : 0;
		}
	}
}
