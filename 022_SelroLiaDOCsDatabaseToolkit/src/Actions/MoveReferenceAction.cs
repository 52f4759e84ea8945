/*
 * Moves a reference, identified by the Guid of its ParameterGroups record, into the reference
 * catalog folder given by a path. The folder path is created through the catalog gateway.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	using System;
	using Common;
	using Database;
	using DatabaseObjects;
	using static SelroLia.DOCs.DatabaseObjects.Fields;
	using DatabaseObjects.Gateways;

	public class MoveReferenceAction : SetupAction
	{
		Guid _referenceGuid;
		string _catalogFolderPath;

		public MoveReferenceAction(Guid referenceGuid, string catalogFolderPath)
		{
			_referenceGuid = referenceGuid;
			_catalogFolderPath = catalogFolderPath;
		}

		#region Overrides of SetupAction(состовление файла установок)

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Сессия.</param>
		protected override void Run(DatabaseSession session)
		{
			var catalogGateway = new ReferenceCatalogGateway(Database, DefaultSession);
			int id = catalogGateway.GetRecordId(SystemTables.ParameterGroups, ParameterGroups.PK, ParameterGroups.Guid, _referenceGuid);
			// An id that is not positive means no record was found, and then nothing is created or
			// moved.
			if (id > 0)
			{
				// The folder path is created only once the reference is known to exist, and its
				// record id becomes the move target.
				var folderRecordId = catalogGateway.CreateFolderPath(_catalogFolderPath);
				catalogGateway.MoveReferenceCatalogItem(id, folderRecordId);
			}
		}

		/// <summary>
		/// Видимость действия.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		#endregion
	}
}
