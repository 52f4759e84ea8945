/*
 * Sets a named property on the instruction objects passed to Execute, using the given action
 * string and value. ObjectDefaultType is TechnologicalInstruction, and OfType keeps only
 * TechnologicalInstructionAccessor items from the array, so objects of any other type are skipped.
 */
using System.Linq;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class AssignTechnologicalInstructionPropertyActivity : Base.AssignTechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Установить свойство инструкции";

		public AssignTechnologicalInstructionPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalInstruction;

		protected override void Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor[] objects, string actionString, object value)
		{
			// If the property manager returns false, the activity fails with ArgumentNullException
			// naming actionString.
			if (!Elements.TechnologicalInstructionPropertyManager.SetPropertyValue(actionString, objects.OfType<ObjectModel.TechnologicalInstructionAccessor>(), value))
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
