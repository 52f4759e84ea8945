/*
 * Class tree for the resource-units reference: CreateClassObject builds each class node, and
 * OptionsUnitsObject finds the unit class by its fixed GUID key.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.OptionsUnits
{
	public class OptionsUnitsTypes : SpecialClassTree<OptionsUnitsType>
	{
		public class Keys
		{
			public static readonly Guid OptionsUnitsObject = new Guid("0225c426-962c-583d-b877-e8234021f402");
		}

		internal OptionsUnitsTypes(ParameterGroup group) : base(group)
		{
		}

		public OptionsUnitsType OptionsUnitsObject => Find(Keys.OptionsUnitsObject);

		protected override OptionsUnitsType CreateClassObject(Guid classGuid)
		{
			// classGuid is ignored, so every class in this tree gets the same node type.
			return new OptionsUnitsType(this);
		}
	}
}
