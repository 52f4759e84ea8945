using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Imports the project resources reference; its objects are written as any reference's objects,
	/// matched by Guid.
	/// </summary>
	internal class ImportProjectResourceAction : ImportObjectAction
	{
		public ImportProjectResourceAction(ImportContext context, ReferenceGateway referenceGateway, ImportGateway importGateway)
			: base(context, referenceGateway, importGateway)
		{
		}
	}
}
