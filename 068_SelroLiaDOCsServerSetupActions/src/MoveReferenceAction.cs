/*
 * Moves one reference, found by its GUID in the parameter groups table, into a catalog folder
 * given as a path. Run looks up the record ID and returns without changes if the ID is not
 * positive. Otherwise it creates the folder path and moves the item there.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class MoveReferenceAction : SetupAction
	{
		private Guid _referenceGuid;
		private readonly string _catalogFolderPath;

		public MoveReferenceAction(Guid referenceGuid, string catalogFolderPath)
		{
			_referenceGuid = referenceGuid;
			_catalogFolderPath = catalogFolderPath;
		}

		protected override void Run(DatabaseSession session)
		{
			var referenceCatalogGateway = new ReferenceCatalogGateway(Database, DefaultSession);

			// Finds ParameterGroups.PK by ParameterGroups.Guid; a non-positive result is treated
			// as the reference not being present.
			var referenceId = referenceCatalogGateway.GetRecordId(SystemTables.ParameterGroups, ParameterGroups.PK, ParameterGroups.Guid, _referenceGuid);

			if (referenceId <= 0)
				return;

			// Создаем путь к папке
			var catalogFolderId = referenceCatalogGateway.CreateFolderPath(_catalogFolderPath);

			referenceCatalogGateway.MoveReferenceCatalogItem(referenceId, catalogFolderId);
		}

		public override bool Visible => false;

		public override string ActionComment => Texts.MoveReferenceAction;
	}
}
