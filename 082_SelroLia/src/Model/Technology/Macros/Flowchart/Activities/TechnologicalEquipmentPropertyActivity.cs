/*
 * Reads one property of a piece of technological equipment. Execute receives the object, action
 * string and link name, casts the object to TechnologicalEquipmentAccessor and lets
 * TechnologicalEquipmentPropertyManager fill in the value that it returns.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class TechnologicalEquipmentPropertyActivity : Base.TechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Получить свойство оснащения";

		public TechnologicalEquipmentPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalEquipment;

		protected override object Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject, string actionString, string linkName)
		{
			// When the manager returns false, no value is produced and ArgumentNullException
			// naming actionString is thrown.
			if (Elements.TechnologicalEquipmentPropertyManager.GetPropertyValue(actionString, (ObjectModel.TechnologicalEquipmentAccessor)referenceObject, out object value, linkName))
				return value;
			else
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
