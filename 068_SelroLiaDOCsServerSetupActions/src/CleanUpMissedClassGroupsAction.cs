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
			// Valid parameter group guids that class groups may still point to.
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ParameterGroups, session.Database);
			query.AddField(Fields.ParameterGroups.Guid);

			// Deletes class groups whose parameter group guid is not in that list, so those left
			// behind after a parameter group is removed go away.
			DeleteQueryBuilder deleteQuery = DeleteQueryBuilder.Create(SystemTables.ClassGroups, session.Database);
			deleteQuery.Where.AddOneOfTerm(Fields.ClassGroups.GroupGuid, query).Not = true;
			// An empty parameter group table makes every class group match and be deleted.
			deleteQuery.ExecuteNonQuery();
		}

		/// <inheritdoc/>
		public override bool Visible => false;

		/// <inheritdoc/>
		public override string ActionComment => Strings.Texts.CleanUpMissedClassGroupsAction;
	}
}
