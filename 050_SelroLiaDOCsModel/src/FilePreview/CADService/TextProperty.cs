namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a property with a text value.
	/// </summary>
	public sealed class TextProperty : Property<string>
	{
		/// <summary>
		/// Returned by PropertyCollection.GetTextProperty. Other property types give null there.
		/// </summary>
		public TextProperty(string name, string value) : base(name, value)
		{
		}
	}
}
