/*
 * Reads object rows from one parameter-group table in pages, as an enumerator whose each MoveNext
 * yields the next page. The first MoveNext opens a database session. Every call builds a select
 * with Top set to PageSize and Offset set to the rows read so far, runs it and loads the rows into
 * Current. An empty page ends enumeration. Reset rewinds the offset but keeps the session, and
 * Dispose closes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.DataRead;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
	/// <summary>Читатель объектов из БД с чтением пачками. Объекты читаем в порядке их сортировки таблицы.</summary>
	public class ObjectDataPageReader : IEnumerator<ICollection<ObjectData>>
	{
		private readonly DatabaseGateway _database;
		private readonly string _tableName;
		private readonly string _tableAlias;
		private readonly ParameterInfo[] _parameters;
		/// <summary>
		/// Running total of rows read, used as the next page's offset: with PageSize 500, the third
		/// call starts at 1000.
		/// </summary>
		private int _readCount;

		private DatabaseSession _session;
		private bool _disposed;

		public ObjectDataPageReader(DatabaseGateway database,
									int pageSize,
									int parameterGroupId,
									string tableName,
									ParameterInfo[] parameters)
		{
			_database = database;
			PageSize = pageSize;

			// Group id 7 gives alias "g7", which qualifies every field and condition of the query.
			_tableAlias = "g" + parameterGroupId;
			_tableName = tableName;
			_parameters = parameters;
		}

		public ObjectDataPageReader(DatabaseGateway database, int pageSize, ParameterGroup parameterGroup, ParameterInfo[] parameters)
			: this(database, pageSize, ((PrimaryKey)parameterGroup.Key).Id, parameterGroup.TableName, parameters) { }

		/// <summary>Размер страницы чтения объектов</summary>
		public int PageSize { get; }

		public ICollection<ObjectData> Current { get; private set; }

		object IEnumerator.Current => Current;

		public bool MoveNext()
		{
			// The session is opened once and reused until Dispose.
			if (_session is null)
				_session = new DatabaseSession(_database);

			return ReadObjects();
		}

		public virtual void Reset()
		{
			Current = null;
			_readCount = 0;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private DbDataReader ExecuteQuery()
		{
			SelectQueryBuilder selectQuery = BuildSelectQuery();
			int commandTimeout = GetTimeout(selectQuery);
			// The scaled timeout applies on the gateway around ExecuteReader.
			using (new FixValue<int>(_database, nameof(DatabaseGateway.CommandTimeout), commandTimeout))
			{
				return selectQuery.ExecuteReader();
			}
		}

		private int GetTimeout(SelectQueryBuilder select)
		{
			// Adds one base timeout per 15 selected fields, with a minimum of one. For example, 4
			// system fields plus 40 parameters give 44 / 15 = 2, so the timeout is doubled. 10
			// fields give 0, which is raised to 1.
			return Math.Max(select.FieldCount / 15, 1) * _database.CommandTimeout;
		}

		private bool ReadObjects()
		{
			using (DbDataReader reader = ExecuteQuery())
			{
				Current = ReadPage(reader);
			}

			int count = Current.Count;
			_readCount += count;

			// An empty page is the end signal, so a row count that is an exact multiple of
			// PageSize costs one extra, empty query.
			return Current.Count > 0;
		}

		private ICollection<ObjectData> ReadPage(DbDataReader reader)
		{
			try
			{
				var result = new List<ObjectData>();
				while (reader.Read())
					result.Add(ReadRow(reader));
				return result;
			}
			catch (Exception e)
			{
				// The query is logged only when the reader exposes it, and throw then rethrows the
				// exception with its original stack.
				string query = (reader as DocsDbDataReader)?.SourceQuery?.ToString();
				if (!string.IsNullOrEmpty(query))
					NLogHelper.Log.Error(e, string.Format(Texts.SourceQueryText, query));
				throw;
			}
		}

		private SelectQueryBuilder BuildSelectQuery()
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(
				_tableName,
				_tableAlias,
				_database);

			// The AddField order fixes the ordinals ReadRow uses: 0 ObjectId, 1 ObjectTypeId, 2
			// Version, 3 Deleted, then parameters from 4 in array order.
			query.AddField(_tableAlias, SystemFields.ObjectId);
			query.AddField(_tableAlias, SystemFields.ObjectTypeId);
			query.AddField(_tableAlias, SystemFields.Version);
			query.AddField(_tableAlias, SystemFields.Deleted);

			foreach (ParameterInfo parameter in _parameters)
			{
				query.AddField(_tableAlias, parameter.FieldName);
			}

			query.Top = PageSize;
			query.Offset = _readCount;

			// A fixed sort by object id, then type id, gives the same row sequence on each call,
			// which offset paging needs to avoid skipping or repeating rows.
			query.AddOrder(SystemFields.ObjectId, SortOrder.Ascending);
			query.AddOrder(SystemFields.ObjectTypeId, SortOrder.Ascending);

			// Keeps rows whose Version is 1, or whose Version is 0 and Deleted is 0 or null.
			TermBlock termBlock = query.Where
							.AddBlock(LogicalOperatorType.And)
								.AddBlock(LogicalOperatorType.Or);

			termBlock.AddBlock(LogicalOperatorType.And)
				.AddTerm(_tableAlias, SystemFields.Version, OperationType.Equal, 1);

			TermBlock deletedBlock = termBlock.AddBlock(LogicalOperatorType.And);
			deletedBlock.AddTerm(_tableAlias, SystemFields.Version, OperationType.Equal, 0);
			TermBlock notDeletedBlock = deletedBlock.AddBlock(LogicalOperatorType.Or);
			notDeletedBlock.AddTerm(_tableAlias, SystemFields.Deleted, OperationType.Equal, 0);
			notDeletedBlock.AddTerm(_tableAlias, SystemFields.Deleted, OperationType.Is, _database.ValuesManager.NullValueString);

			return query;
		}

		private ObjectData ReadRow(DbDataReader reader)
		{
			// Version becomes a flag that is true only for 1, and a null Deleted reads as 0.
			return new ObjectData(reader.GetInt32(0),
								 reader.GetInt32(1),
								 ReadParameters(reader, 4, _parameters),
								 reader.GetInt32(2) == 1 ,
								 reader.IsDBNull(3) ? 0 : reader.GetInt32(3));
		}

		private IReadOnlyCollection<ObjectParameter> ReadParameters(DbDataReader reader, int ordinal, IList<ParameterInfo> parameterInfoCollection)
		{
			List<ObjectParameter> parameters = new List<ObjectParameter>(parameterInfoCollection.Count);

			for (int i = 0; i < parameterInfoCollection.Count; i++)
			{
				parameters.Add(ReadParameter(reader, i + ordinal, parameterInfoCollection[i]));
			}

			return parameters;
		}

		private static ObjectParameter ReadParameter(DbDataReader reader, int ordinal, ParameterInfo parameterInfo)
		{
			object value = reader.GetValue(ordinal);

			// DBNull is turned into null.
			return new ObjectParameter(parameterInfo, value == DBNull.Value ? null : value);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Calls after the first Dispose do nothing.
			if (_disposed)
				return;

			if (disposing)
			{
				DisposeSession();
			}

			_disposed = true;
		}

		private void DisposeSession()
		{
			_session?.Dispose();
			_session = null;
		}
	}
}
