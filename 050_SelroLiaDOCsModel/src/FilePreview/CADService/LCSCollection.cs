namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a collection of SelroLiaCAD local coordinate systems.
	/// </summary>
	public sealed class LCSCollection : ModelObjectCollection<LCS>
	{
	}
}
