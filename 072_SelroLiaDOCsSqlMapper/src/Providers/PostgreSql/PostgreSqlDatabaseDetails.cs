/*
 * Describes a fixed PostgreSQL capability profile for the mapper; only the version, schema name
 * and bulk-insert flag differ between instances.
 */
using System;

using Npgsql;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	#region Class PostgreSqlDatabaseDetails

	internal sealed class PostgreSqlDatabaseDetails : DatabaseDetails
	{
		#region Fields

		private readonly string _schemaName;
		private readonly bool _supportBulkInsert;
		#endregion

		#region Constructors

		public PostgreSqlDatabaseDetails(Version version, string schemaName, bool supportBulkInsert)
			: base(version)
		{
			_schemaName = schemaName;
			_supportBulkInsert = supportBulkInsert;
		}

		#endregion
		#region Override Properties

		public override string SchemaName => _schemaName;

		/// <summary>
		/// The limits reported are 25000 items in one IN list and, below, 1000 rows per multi-row
		/// change.
		/// </summary>
		public override int MaxInListItems => 25000;

		public override bool SupportMultiChanging => true;

		public override int MaxRowsPerChanging => 1000;

		public override bool LikeEscaping => true;

		public override bool TableEndsEmptyRows => false;

		public override bool SupportComments => true;

		public override bool SupportOffset => true;

		/// <summary>
		/// Unlike the other flags, bulk-insert support comes from the constructor rather than being
		/// fixed to true or false.
		/// </summary>
		public override bool SupportBulkInsert => _supportBulkInsert;

		public override bool SupportViews => true;

		public override bool SupportIndexes => true;
		#endregion
	}

	#endregion
}
