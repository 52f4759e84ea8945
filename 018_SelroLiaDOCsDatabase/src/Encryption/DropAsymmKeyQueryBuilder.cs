/*
 * Builds the MSSQL statement that drops an asymmetric key, prefixed by an IF EXISTS check against
 * sys.asymmetric_keys when CheckExistence is set; PostgreSQL and Oracle calls throw
 * NotSupportedException.
 */
using System;
using System.Text;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.Database.Encryption
{
	/// <summary>
	/// Удаление ключа ассиметричного шифрования
	/// </summary>
	[DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
	public class DropAsymmKeyQueryBuilder : StructureQuery
	{
		public virtual string KeyName { get; set; }
		public virtual bool CheckExistence { get; set; }

		public DropAsymmKeyQueryBuilder(DatabaseGateway database, string keyName) : base(database)
		{
			KeyName = keyName;
			//по умолчанию проверяем на существование
			CheckExistence = true;
		}

		public override void GetSqlText(StringBuilder builder)
		{
			if(CheckExistence && !string.IsNullOrEmpty(KeyName))
			{
				// Brackets are stripped and single quotes doubled for the string literal, so
				// "[my'key]" becomes 'my''key'.
				builder.AppendFormat("IF EXISTS(SELECT [asymmetric_key_id] FROM [sys].[asymmetric_keys] WHERE [name] = '{0}')",
					KeyName.Trim('[', ']').Replace("'", "''"));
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
			// Null or whitespace names throw here, even though GetSqlText emits no guard for them.
			if(string.IsNullOrWhiteSpace(KeyName))
				throw new NotSupportedException();

			// The key name is appended as a bracket-quoted identifier.
			builder.Append("/* CryptoSQL start */   ");
			builder.Append("DROP ASYMMETRIC KEY ");
			// Closing brackets are doubled after trimming, so "[a]b]" trims to "a]b" and is
			// emitted as [a]]b].
			builder.Append("[" + KeyName.Trim('[', ']').Replace("]", "]]") + "]");
			builder.Append(" ");
			builder.Append("   /* CryptoSQL end */");
		}
	}
}
