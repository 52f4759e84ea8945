namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a collection of SelroLiaCAD connectors.
	/// </summary>
	public sealed class ConnectorCollection : ModelObjectCollection<Connector>
	{
	}
}
