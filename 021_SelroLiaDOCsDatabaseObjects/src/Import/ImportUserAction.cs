using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Imports the users reference: after an existing user is updated, the cached information of
	/// that user (groups) is dropped; it is read again from the database on next use.
	/// </summary>
	internal class ImportUserAction : ImportObjectAction
	{
		public ImportUserAction(ImportContext context, ReferenceGateway referenceGateway, ImportGateway importGateway)
			: base(context, referenceGateway, importGateway)
		{
		}

		protected override async ValueTask ObjectCompleteAsync(ReferenceDataObject obj, bool update)
		{
			await base.ObjectCompleteAsync(obj, update);

			if (update && obj.Key.Id > 0)
				UserGroupsCacheManager.RemoveUserInfo(obj.Key.Id);
		}
	}
}
