/*
 * Builds update queries for encryptable tables. Static Create overloads choose a table name for
 * UpdateQueryBuilder, and the class reports encryption support and holds a settable Authenticator.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database.ChangingData
{
	public class ObjectsUpdateQueryBuilder : UpdateQueryBuilder, ICryptoWriteQuery, ICryptoReadQuery, IEncryption
	{
		protected ObjectsUpdateQueryBuilder(string tableName, DatabaseGateway database)
			: base(tableName, database)
		{ }

		public static ObjectsUpdateQueryBuilder Create(string tableName, DatabaseGateway database)
		{
			return new ObjectsUpdateQueryBuilder(tableName, database);
		}
		public static ObjectsUpdateQueryBuilder Create<TEnum>(TEnum tableName, DatabaseGateway database) where TEnum : Enum
		{
			// The table name comes from EnumToString, not from the database's Naming.
			return new ObjectsUpdateQueryBuilder(tableName.EnumToString(), database);
		}
		public static ObjectsUpdateQueryBuilder Create(ParameterGroup table, DatabaseGateway database)
		{
			// The name starts as null and is set next, because Table is called on the new builder
			// itself.
			var builder = new ObjectsUpdateQueryBuilder(null, database);
			builder.TableName = builder.Table(table);

			return builder;
		}

		public override bool EncryptionSupported => true;
		public override string Authenticator { get; set; }
	}
}
