/*
 * Class node of the manufacture-positions class tree: Classes returns its owning tree as
 * ManufacturePositionsTypes, and IsManufacturePositionObject checks the class against that tree's
 * one key.
 */
using SelroLia.DOCs.Model.Classes;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ManufacturePositions
{
	public class ManufacturePositionsType : ClassObject
	{
		internal ManufacturePositionsType(ManufacturePositionsTypes owner) : base(owner)
		{
		}

		public new ManufacturePositionsTypes Classes => (ManufacturePositionsTypes)base.Classes;

		public bool IsManufacturePositionObject => IsInherit(ManufacturePositionsTypes.Keys.ManufacturePositionObject);
	}
}
