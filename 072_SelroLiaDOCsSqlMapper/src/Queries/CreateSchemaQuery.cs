using System;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос CREATE SCHEMA.
	/// </summary>
	public abstract class CreateSchemaQuery : DDLQuery
	{
		protected CreateSchemaQuery(Database database, string schemaName) : base(database)
		{
			// A blank or whitespace-only name throws ArgumentNullException, and Description builds
			// on this name.
			SchemaName = !string.IsNullOrWhiteSpace(schemaName) ? schemaName : throw new ArgumentNullException(nameof(schemaName));
		}

		/// <summary>
		/// Имя схемы.
		/// </summary>
		public string SchemaName { get; }

		/// <summary>
		/// Краткое описание контекста выполнения SQL запроса.
		/// </summary>
		public sealed override string Description => "CREATE SCHEMA " + SchemaName;
	}
}
