using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using Fields = SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <inheritdoc/>
	public class CleanUpMissedClassGroupsAction : SetupAction
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="CleanUpMissedClassGroupsAction"/>.
		/// </summary>
		public CleanUpMissedClassGroupsAction()
		{
		}

		/// <inheritdoc/>
		protected override void Run(DatabaseSession session)
		{
			// Valid parameter group ids that links may still point to.
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ParameterGroups, session.Database);
			query.AddField(Fields.ParameterGroups.PK);

			// Deletes links whose parameter group id is not in that list, so links left behind
			// after a parameter group is removed go away.
			DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroupParameterGroupsLinks, session.Database);
			deleteQuery.Where.AddOneOfTerm(Fields.ClassGroups.ParameterGroupId, query).Not = true;
			// An empty parameter group table makes every link match and be deleted.
			deleteQuery.ExecuteNonQuery();
		}

		/// <inheritdoc/>
		public override bool Visible => false;

		/// <inheritdoc/>
		public override string ActionComment => Strings.Texts.CleanUpMissedClassGroupsAction;
	}
}
