/*
 * Reads one property of a processing mode. Execute receives the object, action string and link
 * name, casts the object to ProcessingModeAccessor and lets ProcessingModePropertyManager fill in
 * the value that it returns.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class ProcessingModePropertyActivity : Base.TechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Получить свойство режима";

		public ProcessingModePropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.ProcessingMode;

		protected override object Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject, string actionString, string linkName)
		{
			// When the manager returns false, no value is produced and ArgumentNullException
			// naming actionString is thrown.
			if (Elements.ProcessingModePropertyManager.GetPropertyValue(actionString, (ObjectModel.ProcessingModeAccessor)referenceObject, out object value, linkName))
				return value;
			else
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
