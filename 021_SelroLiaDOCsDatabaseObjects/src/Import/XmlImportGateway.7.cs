namespace SelroLia.DOCs.DatabaseObjects.Import
{
	public partial class XmlImportGateway : ImportGateway
	{
	}
}
