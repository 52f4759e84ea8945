using System;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
	/// <summary>
	/// Возможности SQLite: без схем, многострочные изменения, LIMIT/OFFSET, комментарии, представления
	/// и индексы; массовая вставка - если разрешена параметрами подключения.
	/// </summary>
	internal sealed class SQLiteDatabaseDetails : DatabaseDetails
	{
		private readonly bool _supportBulkInsert;

		public SQLiteDatabaseDetails(Version version, bool supportBulkInsert) : base(version)
		{
			_supportBulkInsert = supportBulkInsert;
		}

		public override string SchemaName => null;

		// SQLITE_MAX_VARIABLE_NUMBER по умолчанию 999
		public override int MaxInListItems => 999;

		public override bool SupportMultiChanging => true;

		public override int MaxRowsPerChanging => 500;

		public override bool LikeEscaping => true;

		public override bool TableEndsEmptyRows => false;

		public override bool SupportComments => true;

		public override bool SupportOffset => true;

		public override bool SupportBulkInsert => _supportBulkInsert;

		public override bool SupportViews => true;

		public override bool SupportIndexes => true;
	}
}
