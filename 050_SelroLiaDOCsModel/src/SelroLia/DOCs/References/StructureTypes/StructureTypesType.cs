using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.StructureTypes
{
	/// <summary>
	/// Class node of the structure types class tree.
	/// </summary>
	public class StructureTypesType : ClassObject
	{
		internal StructureTypesType( StructureTypesTypes owner )
			: base( owner )
		{
		}

		public new StructureTypesTypes Classes
		{
			get { return (StructureTypesTypes)base.Classes; }
		}

		/// <summary>
		/// True if StructureTypesTypes.Keys.StructureType class is inherited. Only for class trees.
		/// </summary>
		public bool IsStructureType { get { return IsInherit( StructureTypesTypes.Keys.StructureType ); } }
	}
}
