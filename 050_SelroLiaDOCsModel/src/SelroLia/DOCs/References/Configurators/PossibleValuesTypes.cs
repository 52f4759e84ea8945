/*
 * Class tree of the possible-values reference. It exposes the base possible-value class by its key
 * and makes every class object a PossibleValueType.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.Configurators
{
	public class PossibleValuesTypes : SpecialClassTree<PossibleValueType>
	{
		public class Keys
		{
			public static readonly Guid PossibleValue = new Guid("1BDC4C99-F4B1-4397-AF5D-95EE6C874A09");
		}

		internal PossibleValuesTypes(ParameterGroup group) : base(group)
		{
		}

		public PossibleValueType PossibleValue
		{
			get => Find(Keys.PossibleValue);
		}

		/// <summary>
		/// The GUID is ignored, so every class in this tree becomes a PossibleValueType.
		/// </summary>
		protected override PossibleValueType CreateClassObject(Guid classGuid)
		{
			return new PossibleValueType(this);
		}
	}
}
