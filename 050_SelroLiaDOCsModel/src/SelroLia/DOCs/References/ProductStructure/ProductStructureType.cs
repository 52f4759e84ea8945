using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.ProductStructure
{
	/// <summary>
	/// Class node of the product structure class tree.
	/// </summary>
	public class ProductStructureType : ClassObject
	{
		internal ProductStructureType( ProductStructureTypes owner )
			: base( owner )
		{
		}

		public new ProductStructureTypes Classes
		{
			get { return (ProductStructureTypes)base.Classes; }
		}

		/// <summary>
		/// True if ProductStructureReferenceObject class is inherited. Only for class trees.
		/// </summary>
		public bool IsProductStructureReferenceObject { get { return IsInherit( ProductStructureTypes.Keys.ProductStructureReferenceObject ); } }

		/// <summary>
		/// True if TechnologicalStructureReferenceObject class is inherited. Only for class trees.
		/// </summary>
		public bool IsTechnologicalStructureReferenceObject { get { return IsInherit( ProductStructureTypes.Keys.TechnologicalStructureReferenceObject ); } }
	}
}
