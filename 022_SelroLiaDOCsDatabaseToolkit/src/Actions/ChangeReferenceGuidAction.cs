/*
 * Replaces a parameter group's GUID with a new one in ParameterGroups. It then rewrites GroupGuid
 * in ClassGroups the same way, so class-group rows keep pointing at the renamed group. If no row
 * has the old GUID, both updates change nothing.
 */
using System;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class ChangeReferenceGuidAction : SetupAction
	{
		private Guid _refOldGuid;
		private Guid _refNewGuid;

		public ChangeReferenceGuidAction(Guid refOldGuid, Guid refNewGuid)
		{
			_refOldGuid = refOldGuid;
			_refNewGuid = refNewGuid;
		}

		protected override void Run(DatabaseSession session)
		{
			UpdateQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.SetFieldValue<Fields.ParameterGroups>(Fields.ParameterGroups.Guid, Database.Escape(_refNewGuid))
				.WithTerm(Fields.ParameterGroups.Guid, "=", Database.Escape(_refOldGuid))
				.ExecuteNonQuery();

			UpdateQueryBuilder.Create(SystemTables.ClassGroups, Database)
				.SetFieldValue<Fields.ClassGroups>(Fields.ClassGroups.GroupGuid, Database.Escape(_refNewGuid))
				.WithTerm(Fields.ClassGroups.GroupGuid, "=", Database.Escape(_refOldGuid))
				.ExecuteNonQuery();
		}

		public override bool Visible { get { return false; } }
	}
}
