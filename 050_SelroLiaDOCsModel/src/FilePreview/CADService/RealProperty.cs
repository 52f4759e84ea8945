namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a property with a real value.
	/// </summary>
	public sealed class RealProperty : Property<double>
	{
		/// <summary>
		/// PropertyCollection.GetRealProperty returns this value as a double.
		/// </summary>
		public RealProperty(string name, double value) : base(name, value)
		{
		}
	}
}
