/*
 * Sets a named property on the parameter objects passed to Execute, using the given action string
 * and value. ObjectDefaultType is TechnologicalParameter, and OfType keeps only
 * TechnologicalParameterAccessor items from the array, so objects of any other type are skipped.
 */
using System.Linq;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class AssignTechnologicalParameterPropertyActivity : Base.AssignTechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Установить свойство параметра";

		public AssignTechnologicalParameterPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalParameter;

		protected override void Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor[] objects, string actionString, object value)
		{
			// If the property manager returns false, the activity fails with ArgumentNullException
			// naming actionString.
			if (!Elements.TechnologicalParameterPropertyManager.SetPropertyValue(actionString, objects.OfType<ObjectModel.TechnologicalParameterAccessor>(), value))
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
