namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a property with an integer value.
	/// </summary>
	public sealed class IntProperty : Property<int>
	{
		/// <summary>
		/// PropertyCollection.GetRealProperty also accepts this type, converting 3 to 3.0.
		/// </summary>
		public IntProperty(string name, int value) : base(name, value)
		{
		}
	}
}
