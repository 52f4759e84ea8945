/*
 * Sets a named property on the technological process objects passed to Execute, using the given
 * action string and value. ObjectDefaultType is TechnologicalProcess, and OfType keeps only
 * TechnologicalProcessAccessor items, so objects of any other type are skipped.
 */
using System.Linq;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class AssignTechnologicalProcessPropertyActivity : Base.AssignTechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Установить свойство техпроцесса";

		public AssignTechnologicalProcessPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalProcess;

		protected override void Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor[] objects, string actionString, object value)
		{
			// If the property manager returns false, the activity fails with ArgumentNullException
			// naming actionString.
			if (!Elements.TechnologicalProcessPropertyManager.SetPropertyValue(actionString, objects.OfType<ObjectModel.TechnologicalProcessAccessor>(), value))
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
