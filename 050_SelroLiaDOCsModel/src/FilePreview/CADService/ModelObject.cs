/// <summary>
/// Contains data structures that represent SelroLiaCAD objects.
/// </summary>
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a SelroLiaCAD object that has a name.
	/// </summary>
	public abstract class ModelObject
	{
		/// <summary>
		/// A name-only object gets an empty UniqueId. A null name or id becomes empty, so
		/// comparisons never see null.
		/// </summary>
		protected ModelObject(string name) : this(name, string.Empty)
		{
		}

		protected ModelObject(string name, string uniqueId)
		{
			Name = name ?? string.Empty;
			UniqueId = uniqueId ?? string.Empty;
		}

		public string Name { get; set; }
		public string UniqueId { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}
}
