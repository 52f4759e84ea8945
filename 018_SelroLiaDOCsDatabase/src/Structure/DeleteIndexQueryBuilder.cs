/*
 * Drops an index or, when the name belongs to a constraint, that constraint. The SQL Server script
 * decides at run time between ALTER TABLE DROP CONSTRAINT and DROP INDEX. PostgreSQL drops by
 * index name alone. Oracle queries the data dictionary through a SelectQueryBuilder and then runs
 * the matching drop itself.
 */
using System;
using System.Text;

using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Удаляет индекс
	/// </summary>
	public class DeleteIndexQueryBuilder : StructureQuery
	{
		#region Поля

		private string _tableName = null;
		private string _indexName = null;
		/// <summary>
		/// Used only on Oracle, where it decides whether the name is looked up as a constraint or
		/// as an index.
		/// </summary>
		private bool _isUnique = false;

		#endregion

		#region Конструкторы

		/// <summary>
		/// Оператор для удаления индекса
		/// </summary>
		/// <param name="tableName">Имя таблицы</param>
		/// <param name="indexName">Имя индекса</param>
		public DeleteIndexQueryBuilder(string tableName, string indexName, bool isUnique, DatabaseGateway database) : base(database)
		{
			_tableName = tableName;
			_indexName = indexName;
			_isUnique = isUnique;
		}

		#endregion

		#region Свойства

		/// <summary>
		/// Имя таблицы
		/// </summary>
		public string TableName
		{
			get { return _tableName; }
			set { _tableName = value; }
		}

		/// <summary>
		/// Имя индекса
		/// </summary>
		public string IndexName
		{
			get { return _indexName; }
			set { _indexName = value; }
		}

		/// <summary>
		/// Индекс уникальности
		/// </summary>
		public bool IsUnique
		{
			get { return _isUnique; }
			set { _isUnique = value; }
		}

		#endregion

		#region Методы

		/// <summary>
		/// Возвращает текст команды
		/// </summary>
		public override void GetSqlText(StringBuilder builder)
		{
			// A fresh id is appended to the variable name so that several of these scripts can
			// share one batch, since T-SQL rejects declaring the same variable twice in a batch.
			ulong tempVar = (ulong)CommonSqlExtensions.GetNextUniqueId();
			// The variable is set to 1 only when the name is a primary key in sys.objects.
			// Otherwise it stays NULL, and control moves to the sys.indexes check, which drops a
			// plain index if one exists.
			builder.AppendFormat(@"DECLARE @is_unique_const{2} int;
select @is_unique_const{2} = 1 from sys.objects where object_id = OBJECT_ID(N'[dbo].[{1}]') and type = 'PK'
IF (@is_unique_const{2} IS NOT NULL)
BEGIN
IF (@is_unique_const{2} = 1)
    ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [{1}];
ELSE
    DROP INDEX [{1}] ON [dbo].[{0}];
END
ELSE
BEGIN
    IF EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id('[dbo].[{0}]') AND NAME =N'{1}')
    DROP INDEX [{1}] ON [dbo].[{0}];
END
", Database.GetTableNameOnly(_tableName), Database.GetTableNameOnly(_indexName), tempVar);
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			// Quotes are trimmed before Escape and the table name is not used. With CONCURRENTLY
			// the drop does not block writes to the table, and it cannot run inside a transaction
			// block.
			builder.AppendFormat("DROP INDEX CONCURRENTLY IF EXISTS {0} CASCADE", Database.Escape(_indexName.Trim('"')));
		}

		public override object ExecuteOracle(ExecuteType type)
		{
			if (_isUnique)
			{
				SelectQueryBuilder query = SelectQueryBuilder.Create("USER_CONSTRAINTS", Database);
				query.AddField("COUNT(*)");
				// Dictionary views hold names without quotes, so the quotes are trimmed for the
				// lookup and added back in the DDL.
				query.Where.AddTerm("TABLE_NAME", "=", Database.Escape(_tableName.Trim('"')));
				query.Where.AddTerm("CONSTRAINT_NAME", "=", Database.Escape(_indexName.Trim('"')));
				if (query.ExecuteInt() > 0)
					return Database.ExecuteNonQuery($@"ALTER TABLE ""{_tableName}"" DROP CONSTRAINT ""{_indexName}""", -1);
			}
			else
			{
				SelectQueryBuilder query = SelectQueryBuilder.Create("IND", Database);
				query.AddField("COUNT(*)");
				query.Where.AddTerm("INDEX_NAME", "=", Database.Escape(_indexName.Trim('"')));
				if (query.ExecuteInt() > 0)
					return Database.ExecuteNonQuery($@"DROP INDEX ""{_indexName}""", -1);
			}
			// A zero count means nothing is executed and 0 is returned.
			return 0;
		}

		public override void GetOracleText(StringBuilder builder)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
