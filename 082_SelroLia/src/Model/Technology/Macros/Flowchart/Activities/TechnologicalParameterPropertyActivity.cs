/*
 * Reads one property of a technological parameter. Execute receives the object, action string and
 * link name, casts the object to TechnologicalParameterAccessor and lets
 * TechnologicalParameterPropertyManager fill in the value that it returns.
 */
namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class TechnologicalParameterPropertyActivity : Base.TechnologicalObjectPropertyActivityBase
	{
		public static readonly string Name = "Получить свойство параметра";

		public TechnologicalParameterPropertyActivity()
		{
			base.DisplayName = Name;
		}

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalParameter;

		protected override object Execute(System.Activities.NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject, string actionString, string linkName)
		{
			// When the manager returns false, no value is produced and ArgumentNullException
			// naming actionString is thrown.
			if (Elements.TechnologicalParameterPropertyManager.GetPropertyValue(actionString, (ObjectModel.TechnologicalParameterAccessor)referenceObject, out object value, linkName))
				return value;
			else
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
