/*
 * Enables or disables one named index on one table, and is hidden from the setup list. Run builds
 * and executes a single DisableTableIndexesQueryBuilder statement. The comment text names both the
 * index and the table.
 */
using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ChangeIndexEnabledAction : DatabaseAction
	{
		private readonly string _tableName;

		private readonly string _indexName;

		private readonly bool _isEnabled;

		public ChangeIndexEnabledAction( string tableName, string indexName, bool isEnabled )
		{
			_tableName = tableName;
			_indexName = indexName;
			_isEnabled = isEnabled;
		}

		protected override void Run( DatabaseSession session )
		{
			// The builder takes a disable flag, so the enable flag is inverted: passing isEnabled
			// = true gives false here, which means do not disable.
			DisableTableIndexesQueryBuilder
				.Create( _tableName, _indexName, !_isEnabled, Database )
				.ExecuteNonQuery();
		}

		public override bool Visible
		{
			get
			{
				return false;
			}
		}

		public override string ActionComment
		{
			get
			{
				return String.Format( Strings.Texts.ChangeIndexEnabledAction, _indexName, _tableName );
			}
		}
	}
}
