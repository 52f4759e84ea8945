/*
 * Drops one index from a table during setup. The action is always hidden from the setup list. By
 * default it runs the drop in a tolerant way, so an index that is missing or cannot be dropped
 * does not stop setup.
 */
using System.Data;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteIndexAction : SetupAction
	{
		private readonly string _tableName;
		private readonly string _indexName;
		private readonly bool _isUnique;

		/// <summary>
		/// Defaults to true; set it to false to make a failing drop surface as an error instead of
		/// being ignored.
		/// </summary>
		public bool IgnoreErrors { get; set; } = true;

		public DeleteIndexAction( string tableName, string indexName, bool isUnique = false )
		{
			_tableName = tableName;
			_indexName = indexName;
			_isUnique = isUnique;
		}

		protected override void Run( DatabaseSession session )
		{
			// The unique flag goes to the query builder. TryExecuteNonQuery is used when errors
			// are ignored, and ExecuteNonQuery when they must propagate.
			DropIndexQueryBuilder query = new DropIndexQueryBuilder( _tableName, _indexName, _isUnique, Database );
			if ( IgnoreErrors )
				query.TryExecuteNonQuery( false, true, IsolationLevel.Unspecified );
			else
				query.ExecuteNonQuery( false, IsolationLevel.Unspecified );
		}

		public override bool Visible => false;

		public override string ActionComment
		{
			get { return string.Format( Texts.DeleteIndexAction, _indexName, _tableName ); }
		}
	}
}
