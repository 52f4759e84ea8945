/*
 * Keeps fragments unique by UniqueId instead of by name, so unnamed fragments are accepted; a
 * second fragment with the same id is rejected, and this includes two empty ids.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using System.Linq;

	/// <summary>
	/// Represents a collection of SelroLiaCAD fragments.
	/// </summary>
	public sealed class FragmentCollection : ModelObjectCollection<Fragment>
	{
		public override bool Add(Fragment modelObject)
		{
			if (Collection == null || modelObject == null)
			{
				return false;
			}

			if (Collection.Any(mo => mo.UniqueId == modelObject.UniqueId))
			{
				return false;
			}

			Collection.Add(modelObject);

			return true;
		}
	}
}
