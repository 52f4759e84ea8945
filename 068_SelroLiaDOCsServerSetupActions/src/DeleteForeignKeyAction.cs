/*
 * Removes one named foreign key from a table during server setup, by building a drop-foreign-key
 * query and running it on the setup database. The action shows up in the setup list only when a
 * display name is given.
 */
using System.Data;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteForeignKeyAction : SetupAction
	{
		/// <summary>
		/// Converts the system-table enum to its string name and passes it to the string-based
		/// constructor.
		/// </summary>
		public DeleteForeignKeyAction( SystemTables systemTable, string fkName, string name = "" )
			: this( systemTable.EnumToString(), fkName, name )
		{
		}

		public DeleteForeignKeyAction( string tableName, string fkName, string name = "" )
		{
			_tableName = tableName;
			_fkName = fkName;

			// Name is set and Visible becomes true only for a non-blank name; otherwise Visible
			// keeps its default of false, because the property has a getter only and can be set
			// nowhere else.
			if ( !string.IsNullOrWhiteSpace( name ) )
			{
				Name = name;
				Visible = true;
			}
		}

		public override bool Visible { get; }

		protected override void Run( DatabaseSession session )
		{
			DropForeignKeyQueryBuilder query = new DropForeignKeyQueryBuilder( _tableName, _fkName, Database );
			query.ExecuteNonQuery( false, IsolationLevel.Unspecified );
		}

		public override string ActionComment
		{
			// The foreign key name is the first format argument and the table name is the second.
			get { return string.Format( Texts.DeleteForeignKeyAction, _fkName, _tableName ); }
		}

		private readonly string _fkName;
		private readonly string _tableName;
	}
}
