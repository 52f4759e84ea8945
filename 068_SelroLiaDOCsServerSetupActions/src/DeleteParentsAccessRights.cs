/*
 * Clears the bit worth 8 in the Type field of every parameter group row where that bit is set,
 * using a single UPDATE statement.
 */
using System.Data;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DeleteParentsAccessRights : SetupAction
	{
		protected override void Run( DatabaseSession session )
		{
			const int flag = 8;
			string field = Field( ParameterGroups.Type );
			string bitWhere = SysFunc.GetFlag( field, string.Format( "{0}", flag ) );

			// The new value is written as the expression Type-8. Because of the where term added
			// next, it applies only to rows where GetFlag of Type with 8 is nonzero. For example,
			// with the bit set, a Type of 13 becomes 5, while a row without the bit is not
			// touched.
			FieldValuesQueryBuilder query = UpdateQueryBuilder
				.Create( SystemTables.ParameterGroups, Database )
				.SetFieldValue( field, string.Format( "{0}-{1}", field, flag ) );

			query.Where.Add( new Term( bitWhere, OperationType.NotEqual, 0 ) );

			query.ExecuteNonQuery( false, IsolationLevel.Unspecified );
		}

		public override bool Visible => false;

		public override string ActionComment
		{
			get { return Texts.DeleteParentsAccessRights; }
		}
	}
}
