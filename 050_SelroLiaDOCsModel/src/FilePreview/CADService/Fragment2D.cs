/// <summary>
/// Contains data structures that represent SelroLiaCAD objects.
/// </summary>
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	/// <summary>
	/// Represents a 2D fragment.
	/// </summary>
	public sealed class Fragment2D : Fragment
	{
		#region constructor

		/// <summary>
		/// A fragment built from a name alone has an empty UniqueId, so its service-backed getters
		/// return null.
		/// </summary>
		public Fragment2D(string name) : base(name)
		{
		}
		public Fragment2D(string name, string uniqueId) : base(name, uniqueId)
		{
		}

		#endregion
	}
}
