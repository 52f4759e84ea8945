using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Technology.References
{
	public class TechnologicalEquipmentType : ClassObject
	{
		internal TechnologicalEquipmentType(TechnologicalEquipmentTypes owner)
			: base(owner)
		{ }

		/// <summary>
		/// True for the accessory class and any class inheriting from it.
		/// </summary>
		public bool IsAccessorieType => IsInherit(TechnologicalEquipmentTypes.Keys.Accessorie);
	}
}
