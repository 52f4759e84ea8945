using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.PhysicalStructure
{
	/// <summary>
	/// Class node of the physical structure class tree.
	/// </summary>
	public class PhysicalStructureType : ClassObject
	{
		internal PhysicalStructureType( PhysicalStructureTypes owner )
			: base( owner )
		{
		}

		public new PhysicalStructureTypes Classes
		{
			get { return (PhysicalStructureTypes)base.Classes; }
		}

		/// <summary>
		/// True if PhysicalStructureTypes.Keys.PhysicalStructure class is inherited. Only for class trees.
		/// </summary>
		public bool IsPhysicalStructure { get { return IsInherit( PhysicalStructureTypes.Keys.PhysicalStructure ); } }

		/// <summary>
		/// True if PhysicalStructureTypes.Keys.StructureElement class is inherited. Only for class trees.
		/// </summary>
		public bool IsStructureElement { get { return IsInherit( PhysicalStructureTypes.Keys.StructureElement ); } }
	}
}
