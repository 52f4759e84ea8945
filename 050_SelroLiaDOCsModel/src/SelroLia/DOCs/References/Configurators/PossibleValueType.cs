/*
 * Class type for possible-value objects; IsPossibleValue is true for the possible-value class and
 * any class inheriting from it.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.References.Configurators
{
	public class PossibleValueType : ClassObject
	{
		internal PossibleValueType(PossibleValuesTypes owner) : base(owner)
		{
		}

		public new PossibleValuesTypes Classes
		{
			get => (PossibleValuesTypes) base.Classes;
		}

		public bool IsPossibleValue
		{
			get => IsInherit(PossibleValuesTypes.Keys.PossibleValue);
		}
	}
}
