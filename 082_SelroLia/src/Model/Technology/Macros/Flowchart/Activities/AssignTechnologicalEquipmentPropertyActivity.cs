/*
 * Sets a named property on the equipment objects passed to Execute, using the given action string
 * and value. ObjectDefaultType is TechnologicalEquipment, and OfType keeps only
 * TechnologicalEquipmentAccessor items from the array, so objects of any other type are skipped.
 */
using System.Linq;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class AssignTechnologicalEquipmentPropertyActivity : Base.AssignTechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Установить свойство оснащения";

		public AssignTechnologicalEquipmentPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalEquipment;

		protected override void Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor[] objects, string actionString, object value)
		{
			// If the property manager returns false, the activity fails with ArgumentNullException
			// naming actionString.
			if (!Elements.TechnologicalEquipmentPropertyManager.SetPropertyValue(actionString, objects.OfType<ObjectModel.TechnologicalEquipmentAccessor>(), value))
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
