/*
 * Builds the MS SQL text that drops a symmetric key, optionally guarded by a lookup in
 * sys.symmetric_keys, while the PostgreSQL and Oracle paths throw NotSupportedException.
 * GetSqlText writes the optional IF EXISTS line first and then calls BuildDropQuery, so the guard
 * governs the DROP that follows.
 */
using System;
using System.Text;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Database.Encryption
{
	/// <summary>
	/// Удаление ключа симметричного шифрования
	/// </summary>
	[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
	public class DropSymmKeyQueryBuilder : StructureQuery
	{
		public virtual string KeyName { get; set; }
		public virtual bool CheckExistence { get; set; }

		public DropSymmKeyQueryBuilder(DatabaseGateway database, string keyName) : base(database)
		{
			KeyName = keyName;
			//по умолчанию проверяем на существование
			CheckExistence = true;
		}

		public override void GetSqlText(StringBuilder builder)
		{
			if(CheckExistence && !string.IsNullOrEmpty(KeyName))
			{
				// Brackets are trimmed so "[K1]" and "K1" both match the bare stored name; an
				// empty name skips the guard, and BuildDropQuery then throws.
				builder.Append("IF EXISTS(SELECT [symmetric_key_id] FROM [sys].[symmetric_keys] WHERE [name] = ")
					.Append(Escape(KeyName.Trim('[', ']')))
					.Append(")");
				builder.AppendLine();
			}
			BuildDropQuery(builder);
		}
		public override void GetPostgreSqlText(StringBuilder builder)
		{
			throw new NotSupportedException();
		}
		public override object ExecuteOracle(ExecuteType type)
		{
			throw new NotSupportedException();
		}
		public override void GetOracleText(StringBuilder builder)
		{
			throw new NotSupportedException();
		}

		protected internal virtual void BuildDropQuery(StringBuilder builder)
		{
			if(string.IsNullOrWhiteSpace(KeyName))
				throw new NotSupportedException();

			builder.Append("/* CryptoSQL start */   ");
			builder.Append("DROP SYMMETRIC KEY ");
			// Inner "]" is doubled before re-bracketing, e.g. "[a]b]" trims to "a]b" and becomes
			// "[a]]b]".
			builder.Append("[" + KeyName.Trim('[', ']').Replace("]", "]]") + "]");
			builder.Append(" ");
			builder.Append("   /* CryptoSQL end */");
		}
	}
}
