using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Imports the structure types reference; its objects are written as any reference's objects,
	/// matched by Guid. Once it is done, ImportGateway marks the reference imported and the objects
	/// that were waiting for their structure type are completed.
	/// </summary>
	internal class ImportStructureTypesObjectAction : ImportObjectAction
	{
		public ImportStructureTypesObjectAction(ImportContext context, ReferenceGateway referenceGateway, ImportGateway importGateway)
			: base(context, referenceGateway, importGateway)
		{
		}
	}
}
