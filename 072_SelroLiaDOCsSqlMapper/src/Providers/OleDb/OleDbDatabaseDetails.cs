/*
 * Fixed OLE DB capability limits: no schema name, no comments, no LIKE escaping, and one row per
 * change with no multi-row changing. IN lists may hold up to 25000 items, while the
 * empty-trailing-rows and offset flags come from the constructor.
 */
using System;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
	internal class OleDbDatabaseDetails : DatabaseDetails
	{
		/// <summary>
		/// Set true by OleDbDatabaseDetailsBuilder only for Excel files.
		/// </summary>
		private readonly bool _tableEndsEmptyRows;
		private readonly bool _supportOffset;

		public OleDbDatabaseDetails(Version version, bool tableEndsEmptyRows, bool supportOffset)
			: base(version)
		{
			_tableEndsEmptyRows = tableEndsEmptyRows;
			_supportOffset = supportOffset;
		}

		public override string SchemaName => null;

		public override int MaxInListItems => 25000;

		public override bool SupportMultiChanging => false;

		public override int MaxRowsPerChanging => 1;

		public override bool LikeEscaping => false;

		public override bool TableEndsEmptyRows => _tableEndsEmptyRows;

		public override bool SupportComments => false;

		public override bool SupportOffset => _supportOffset;
	}
}
