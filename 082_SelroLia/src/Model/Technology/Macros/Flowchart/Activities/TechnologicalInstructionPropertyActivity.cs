/*
 * Reads one property of a technological instruction. Execute receives the object, action string
 * and link name, casts the object to TechnologicalInstructionAccessor and lets
 * TechnologicalInstructionPropertyManager fill in the value that it returns.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class TechnologicalInstructionPropertyActivity : Base.TechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Получить свойство инструкции";

		public TechnologicalInstructionPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalInstruction;

		protected override object Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject, string actionString, string linkName)
		{
			// When the manager returns false, no value is produced and ArgumentNullException
			// naming actionString is thrown.
			if (Elements.TechnologicalInstructionPropertyManager.GetPropertyValue(actionString, (ObjectModel.TechnologicalInstructionAccessor)referenceObject, out object value, linkName))
				return value;
			else
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
