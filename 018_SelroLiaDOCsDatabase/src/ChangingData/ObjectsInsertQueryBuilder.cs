/*
 * Builds insert queries for tables whose data can be encrypted. The class reports encryption as
 * supported and holds a settable Authenticator. Its static Create overloads turn a string, an enum
 * value or a ParameterGroup into a table name and pass it to the base InsertQueryBuilder.
 */
using System;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.ChangingData
{
	public class ObjectsInsertQueryBuilder : InsertQueryBuilder, ICryptoWriteQuery, ICryptoReadQuery, IEncryption
	{
		protected ObjectsInsertQueryBuilder(string tableName, DatabaseGateway database)
			: base(tableName, database)
		{ }

		public static ObjectsInsertQueryBuilder Create(string tableName, DatabaseGateway database)
		{
			return  new ObjectsInsertQueryBuilder(tableName, database);
		}
		public static ObjectsInsertQueryBuilder Create<TEnum>(TEnum tableName, DatabaseGateway database) where TEnum : Enum
		{
			// The database is checked first because its Naming resolves the enum value to a table
			// name.
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			return new ObjectsInsertQueryBuilder(database.Naming.GetTableName(tableName), database);
		}
		public static ObjectsInsertQueryBuilder Create(ParameterGroup table, DatabaseGateway database)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			return new ObjectsInsertQueryBuilder(database.Naming.GetTableName(table.TableName), database);
		}

		public override bool EncryptionSupported => true;
		public override string Authenticator { get; set; }
	}
}
