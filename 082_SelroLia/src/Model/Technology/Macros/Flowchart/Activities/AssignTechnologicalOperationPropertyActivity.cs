/*
 * Sets a named property on the operation objects passed to Execute, using the given action string
 * and value. ObjectDefaultType is TechnologicalOperation, and OfType keeps only
 * TechnologicalOperationAccessor items from the array, so objects of any other type are skipped.
 */
using System.Linq;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class AssignTechnologicalOperationPropertyActivity : Base.AssignTechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Установить свойство операции";

		public AssignTechnologicalOperationPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalOperation;

		protected override void Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor[] objects, string actionString, object value)
		{
			// If the property manager returns false, the activity fails with ArgumentNullException
			// naming actionString.
			if (!Elements.TechnologicalOperationPropertyManager.SetPropertyValue(actionString, objects.OfType<ObjectModel.TechnologicalOperationAccessor>(), value))
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
