/*
 * Replaces one class GUID with another in the classes system table with a single UPDATE. The
 * update is guarded so it changes rows only when no class already carries the new GUID, which
 * keeps a repeat run or a clash from producing duplicates.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using ResourceStrings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие, которое меняет GUID класса в базе данных
	/// </summary>
	public class ChangeClassGuidAction : SetupAction
	{
		public ChangeClassGuidAction(Guid oldGuid, Guid newGuid)
		{
			_oldGuid = oldGuid;
			_newGuid = newGuid;
		}

		protected override void Run(DatabaseSession session)
		{
			var updateQueryBuilder = UpdateQueryBuilder.Create(SystemTables.Classes, this.Database);

			var newGuid = updateQueryBuilder.Escape(_newGuid);
			// The subquery selects a constant for any row that already has the new GUID, and the
			// update applies only when that subquery finds nothing. For example, if both the old
			// and the new GUID already exist, no row changes.
			var checkDuplicateSelect = SelectQueryBuilder.Create(SystemTables.Classes, this.Database).AddValueField(1, string.Empty, true)
			.WithTerm(Fields.Classes.Guid, Data.Search.OperationType.Equal, newGuid);

			updateQueryBuilder.WithTerm(Fields.Classes.Guid, Data.Search.OperationType.Equal, updateQueryBuilder.Escape(_oldGuid));
			updateQueryBuilder.Where.AddOneOfNotExistsTerm(checkDuplicateSelect);
			// The same escaped new GUID serves both the duplicate check and the value written.
			updateQueryBuilder.SetFieldValue(Fields.Classes.Guid, newGuid);

			updateQueryBuilder.ExecuteNonQuery();
		}

		public override string ActionComment => ResourceStrings.ChangeClassGuidAction;

		#region Modifyed parameters.
		private readonly Guid _oldGuid;
		private readonly Guid _newGuid;
		#endregion
	}
}
