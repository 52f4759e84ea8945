/*
 * Creates one named index of a table, using the table definition stored as a setup resource.
 * Either constructor stores the table name and the index name. Run loads the definition, finds the
 * index and runs the create statement for it.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseToolkit.Setup;
using SelroLia.DOCs.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class AddIndexAction : SetupAction
	{
		private string _table;
		private string _indexName;

		public AddIndexAction( SystemTable table, string indexName )
		{
			_table = table.EnumToString();
			_indexName = indexName;
		}

		public AddIndexAction( string table, string indexName )
		{
			_table = table;
			_indexName = indexName;
		}

		protected override void Run( DatabaseSession session )
		{
			// Reads the resource named by Resource plus ".tbl" for the current database server.
			// For table "Documents" that is "Setup.Tables.Documents.tbl".
			TableInfo tableInfo = TableInfo.Deserialize( Repository.GetFile( Database.DatabaseServer, Resource + ".tbl" ) );
			IndexInfo index = tableInfo.Indexes.Find( ( IndexInfo i ) => i.Name == _indexName );
			// An index name not found in the definition throws ApplicationException before any SQL
			// runs.
			if( index == null )
				throw new ApplicationException();

			CreateIndexQueryBuilder createIndexQuery = CreateIndexQueryBuilder.Create( tableInfo, index, Database );
			// With this flag set, an index that already exists is not created a second time.
			createIndexQuery.SkipCreateIfIndexExists = true;
			createIndexQuery.ExecuteNonQuery( false );
		}

		public string Resource
		{
			get
			{
				return String.Format( "Setup.Tables.{0}", _table );
			}
		}

		public override bool Visible
		{
			get
			{
				return false;
			}
		}
	}
}
