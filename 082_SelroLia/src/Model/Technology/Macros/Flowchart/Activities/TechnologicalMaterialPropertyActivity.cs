/*
 * Reads one property of a technological material. Execute receives the object, action string and
 * link name, casts the object to TechnologicalMaterialAccessor and lets
 * TechnologicalMaterialPropertyManager fill in the value that it returns.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class TechnologicalMaterialPropertyActivity : Base.TechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Получить свойство материала";

		public TechnologicalMaterialPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalMaterial;

		protected override object Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject, string actionString, string linkName)
		{
			// When the manager returns false, no value is produced and ArgumentNullException
			// naming actionString is thrown.
			if (Elements.TechnologicalMaterialPropertyManager.GetPropertyValue(actionString, (ObjectModel.TechnologicalMaterialAccessor)referenceObject, out object value, linkName))
				return value;
			else
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
