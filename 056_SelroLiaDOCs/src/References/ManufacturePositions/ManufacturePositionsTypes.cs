/*
 * Class tree for the manufacture-positions reference: the base tree calls CreateClassObject to
 * build each class node, and ManufacturePositionsObject finds the position-object class by the
 * fixed GUID in Keys.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ManufacturePositions
{
	public class ManufacturePositionsTypes : SpecialClassTree<ManufacturePositionsType>
	{
		public class Keys
		{
			public static readonly Guid ManufacturePositionObject = new Guid("dc1ac4ee-45e0-5674-a43c-4b101fad0f0e");
		}

		internal ManufacturePositionsTypes(ParameterGroup group) : base(group)
		{
		}

		public ManufacturePositionsType ManufacturePositionObject => Find(Keys.ManufacturePositionObject);

		protected override ManufacturePositionsType CreateClassObject(Guid classGuid)
		{
			// classGuid is not used, so every class in this tree gets the same node type,
			// ManufacturePositionsType.
			return new ManufacturePositionsType(this);
		}
	}
}
