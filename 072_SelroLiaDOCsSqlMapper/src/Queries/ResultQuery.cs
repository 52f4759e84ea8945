using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос, возвращающий данные
	/// </summary>
	public abstract class ResultQuery : Query, ICommandQuery
	{
		#region Конструкторы

		protected ResultQuery(Database database) : base(database, null)
		{
		}

		#endregion

		/// <summary>
		/// Размер страницы
		/// </summary>
		public int PageSize { get; set; }

		#region Выполнение

		/// <inheritdoc />
		public virtual int Run(int timeout = 0)
		{
			// BuildSql runs on every call, so each execution uses the query's current state, and
			// nothing is cached between calls. The same holds for every method below.
			var (sql, context) = BuildSql();
			return Database.Run(sql, context, timeout, Description);
		}

		/// <inheritdoc />
		public virtual async Task<int> RunAsync(int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			// ConfigureAwait(false) keeps the continuation off the caller's synchronization
			// context. This frame then cannot deadlock a caller that blocks on the task.
			return await Database.RunAsync(sql, context, timeout, Description, token).ConfigureAwait(false);
		}

		/// <summary>
		/// This overload passes only a token. It forwards timeout 0, the same value the optional
		/// parameter would supply.
		/// </summary>
		public Task<int> RunAsync(CancellationToken token = default) => RunAsync(0, token);

		#endregion

		#region Получение

		/// <summary>
		/// Получит данные
		/// </summary>
		/// <param name="timeout">Таймаут</param>
		/// <typeparam name="T">Тип результата</typeparam>
		/// <returns>Результат выполнения</returns>
		/// <remarks>Для одной строки будет возвращен только первый элемент (см. <see cref="DbDataReader.Read"/> и <see cref="DbDataReader.GetValue"/>)</remarks>
		public T Get<T>(int timeout = 0)
		{
			var (sql, context) = BuildSql();
			// PageSize is forwarded only by this overload, its async twin and Read/ReadAsync. The
			// offset, readAction, reader, Run and Append paths ignore it.
			return Database.Get<T>(sql, context, timeout, Description, PageSize);
		}

		/// <summary>
		/// Получит данные
		/// </summary>
		/// <param name="timeout">Таймаут</param>
		/// <param name="token">Токен отмены</param>
		/// <typeparam name="T">Тип результата</typeparam>
		/// <returns>Результат выполнения</returns>
		/// <remarks>Для одной строки будет возвращен только первый элемент (см. <see cref="DbDataReader.Read"/> и <see cref="DbDataReader.GetValue"/>)</remarks>
		public async Task<T> GetAsync<T>(int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			return await Database.GetAsync<T>(sql, context, timeout, Description, PageSize, token).ConfigureAwait(false);
		}

		/// <summary>
		/// This overload passes only a token and forwards timeout 0. The (int, int) offset
		/// overloads need both numbers, so a lone token always binds here.
		/// </summary>
		public Task<T> GetAsync<T>(CancellationToken token = default) => GetAsync<T>(0, token);

		/// <summary>
		/// Получит данные с заранее заготовленной серией слепка
		/// </summary>
		/// <param name="readOffset">Смещение серии слепка</param>
		/// <param name="readCount">Количество колонок в серии слепка</param>
		/// <param name="timeout">Таймаут</param>
		/// <typeparam name="T">Тип результата</typeparam>
		/// <returns>Результат выполнения</returns>
		/// <remarks>Для одной строки будет возвращен только первый элемент (см. <see cref="DbDataReader.Read"/> и <see cref="DbDataReader.GetValue"/>)</remarks>
		public T Get<T>(int readOffset, int readCount, int timeout = 0)
		{
			var (sql, context) = BuildSql();
			// The offset overloads pass no PageSize. readOffset and readCount go to Database
			// unchanged.
			return Database.Get<T>(sql, readOffset, readCount, context, timeout, Description);
		}

		/// <summary>
		/// Получит данные с заранее заготовленной серией слепка
		/// </summary>
		/// <param name="readOffset">Смещение серии слепка</param>
		/// <param name="readCount">Количество колонок в серии слепка</param>
		/// <param name="timeout">Таймаут</param>
		/// <param name="token">Токен отмены</param>
		/// <typeparam name="T">Тип результата</typeparam>
		/// <returns>Результат выполнения</returns>
		/// <remarks>Для одной строки будет возвращен только первый элемент (см. <see cref="DbDataReader.Read"/> и <see cref="DbDataReader.GetValue"/>)</remarks>
		public async Task<T> GetAsync<T>(int readOffset, int readCount, int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			return await Database.GetAsync<T>(sql, readOffset, readCount, context, timeout, Description, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Получит данные
		/// </summary>
		/// <param name="readAction">Действие на чтение строки</param>
		/// <param name="timeout">Таймаут</param>
		/// <typeparam name="T">Тип результата</typeparam>
		/// <returns>Результат выполнения</returns>
		public T Get<T>(Func<DbDataReader, T> readAction, int timeout = 0)
		{
			var (sql, context) = BuildSql();
			// readAction is handed to Database as is. This overload passes no PageSize.
			return Database.Get<T>(sql, readAction, context, timeout, Description);
		}

		/// <summary>
		/// Получит данные
		/// </summary>
		/// <param name="readAction">Действие на чтение строки</param>
		/// <param name="timeout">Таймаут</param>
		/// <param name="token">Токен отмены</param>
		/// <typeparam name="T">Тип результата</typeparam>
		/// <returns>Результат выполнения</returns>
		public async Task<T> GetAsync<T>(Func<DbDataReader, T> readAction, int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			return await Database.GetAsync<T>(sql, readAction, context, timeout, Description, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Получит читатель данных
		/// </summary>
		/// <param name="timeout">Таймаут</param>
		/// <param name="behavior">Поведение</param>
		/// <returns>Результат выполнения</returns>
		public DbDataReader GetReader(int timeout = 0, CommandBehavior behavior = CommandBehavior.Default)
		{
			var (sql, context) = BuildSql();
			// The reader is returned without being disposed here, so the caller owns it and must
			// close it. Until it is closed, its command and connection stay in use.
			return Database.GetReader(sql, context, timeout, Description, behavior);
		}

		/// <summary>
		/// Получит читатель данных
		/// </summary>
		/// <param name="timeout">Таймаут</param>
		/// <param name="token">Токен отмены</param>
		/// <param name="behavior">Поведение</param>
		/// <returns>Результат выполнения</returns>
		public async Task<DbDataReader> GetReaderAsync(int timeout = 0, CommandBehavior behavior = CommandBehavior.Default, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			return await Database.GetReaderAsync(sql, context, timeout, Description, behavior, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Получит читатель данных
		/// </summary>
		/// <param name="token">Токен отмены</param>
		/// <returns>Результат выполнения</returns>
		public Task<DbDataReader> GetReaderAsync(CancellationToken token = default) => GetReaderAsync(0, CommandBehavior.Default, token);

		#endregion

		#region Сохранение

		/// <summary>
		/// Сохранит данные
		/// </summary>
		/// <param name="source">Сохраняемые данные</param>
		/// <param name="timeout">Таймаут</param>
		/// <typeparam name="T">Тип источника</typeparam>
		public void Append<T>(ICollection<T> source, int timeout = 0)
		{
			var (sql, context) = BuildSql();
			// For a List<int>, T is inferred as int, and ICollection<int> beats IEnumerable in
			// overload resolution. Any ICollection<T> therefore lands here, and only other
			// sequences fall through to the non-generic overload.
			Database.Append(source, sql, context, timeout, Description);
		}

		/// <summary>
		/// Сохранит данные
		/// </summary>
		/// <param name="source">Сохраняемые данные</param>
		/// <param name="timeout">Таймаут</param>
		/// <typeparam name="T">Тип источника</typeparam>
		public async Task AppendAsync<T>(ICollection<T> source, int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			await Database.AppendAsync(source, sql, context, timeout, Description, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Сохранит данные
		/// </summary>
		/// <param name="source">Сохраняемые данные</param>
		/// <param name="timeout">Таймаут</param>
		public void Append(IEnumerable source, int timeout = 0)
		{
			// This overload receives sources that are not ICollection<T>, such as lazy LINQ
			// queries and non-generic collections.
			var (sql, context) = BuildSql();
			Database.Append(source, sql, context, timeout, Description);
		}

		/// <summary>
		/// Сохранит данные
		/// </summary>
		/// <param name="source">Сохраняемые данные</param>
		/// <param name="timeout">Таймаут</param>
		public async Task AppendAsync(IEnumerable source, int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			await Database.AppendAsync(source, sql, context, timeout, Description, token).ConfigureAwait(false);
		}

		#endregion

		/// <summary>
		/// Получит данные
		/// </summary>
		/// <param name="onPartLoaded">Делегат, вызываемый при получении части данных</param>
		/// <param name="packetSize">Размер пакета</param>
		/// <param name="timeout">Таймаут</param>
		/// <typeparam name="T">Тип результата</typeparam>
		public void Read<T>(Action<T> onPartLoaded, int packetSize, int timeout = 0)
		{
			var (sql, context) = BuildSql();
			// packetSize and PageSize are forwarded as separate arguments. Changing one does not
			// change the other.
			Database.Read(onPartLoaded, packetSize, sql, context, timeout, Description, PageSize);
		}

		/// <summary>
		/// Получит данные
		/// </summary>
		/// <param name="onPartLoaded">Делегат, вызываемый при получении части данных</param>
		/// <param name="packetSize">Размер пакета</param>
		/// <param name="timeout">Таймаут</param>
		/// <param name="token">Токен отмены</param>
		/// <typeparam name="T">Тип результата</typeparam>
		public async Task ReadAsync<T>(Func<T, ValueTask> onPartLoaded, int packetSize, int timeout = 0, CancellationToken token = default)
		{
			var (sql, context) = BuildSql();
			await Database.ReadAsync(onPartLoaded, packetSize, sql, context, timeout, Description, PageSize, token).ConfigureAwait(false);
		}

		/// <summary>
		/// This overload passes only a token. It forwards timeout 0 to the full overload.
		/// </summary>
		public Task ReadAsync<T>(Func<T, ValueTask> onPartLoaded, int packetSize, CancellationToken token = default) => ReadAsync(onPartLoaded, packetSize, 0, token);
	}
}
