/*
 * Adapts a field whose element type is known only at run time to a typed row writer. Create uses
 * reflection to build a PostgreSqlBulkRowWriter<T> for the field's LanguageType, so the field
 * object must really be a MultiValueField<T> of that type. Write then sends the value at a row
 * index to the Npgsql binary importer.
 */
using System;

using NpgsqlTypes;

using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql.Queries
{
	internal abstract class PostgreSqlBulkRowWriter
	{
		public abstract void Write( int rowIndex );

		public static PostgreSqlBulkRowWriter Create( Npgsql.NpgsqlBinaryImporter writer, MultiValueField field )
		{
			return ( PostgreSqlBulkRowWriter ) Activator.CreateInstance( typeof( PostgreSqlBulkRowWriter<> ).MakeGenericType( field.LanguageType ), writer, field );
		}
	}

	internal sealed class PostgreSqlBulkRowWriter<T> : PostgreSqlBulkRowWriter
	{
		private readonly Npgsql.NpgsqlBinaryImporter _writer;
		private readonly MultiValueField<T> _field;
		private readonly NpgsqlDbType _dbType;

		public PostgreSqlBulkRowWriter( Npgsql.NpgsqlBinaryImporter writer, MultiValueField<T> field )
		{
			_writer = writer ?? throw new ArgumentNullException( nameof( writer ) );
			_field = field ?? throw new ArgumentNullException( nameof( field ) );
			// The PostgreSQL type is looked up once per field here, not once for every row
			// written.
			_dbType = PostgreSqlDataTypesConverter.Instance.GetDbType( field.Type );
		}

		public sealed override void Write( int rowIndex )
		{
			// The row index selects which of the field's values goes into the current row of the
			// binary import.
			var value = _field.GetValue( rowIndex );

			_writer.Write( value, _dbType );
		}
	}
}
