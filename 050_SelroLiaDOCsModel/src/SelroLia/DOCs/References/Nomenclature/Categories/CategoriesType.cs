/*
 * Class node of the categories tree; IsLinkCategory reports whether the class inherits from the
 * link-category key.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.Nomenclature.Categories
{
	public class CategoriesType : ClassObject
	{
		internal CategoriesType(CategoriesTypes owner) : base(owner)
		{
		}

		public CategoriesTypes Classes
		{
			get
			{
				return (CategoriesTypes)base.Classes;
			}
		}

		public bool IsLinkCategory
		{
			get
			{
				return IsInherit(CategoriesTypes.Keys.LinkCategory);
			}
		}
	}
}
