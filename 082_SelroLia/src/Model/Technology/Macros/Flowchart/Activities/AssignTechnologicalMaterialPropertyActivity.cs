/*
 * Sets a named property on the material objects passed to Execute, using the given action string
 * and value. ObjectDefaultType is TechnologicalMaterial, and OfType keeps only
 * TechnologicalMaterialAccessor items from the array, so objects of any other type are skipped.
 */
using System.Linq;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class AssignTechnologicalMaterialPropertyActivity : Base.AssignTechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Установить свойство материала";

		public AssignTechnologicalMaterialPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalMaterial;

		protected override void Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor[] objects, string actionString, object value)
		{
			// If the property manager returns false, the activity fails with ArgumentNullException
			// naming actionString.
			if (!Elements.TechnologicalMaterialPropertyManager.SetPropertyValue(actionString, objects.OfType<ObjectModel.TechnologicalMaterialAccessor>(), value))
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
