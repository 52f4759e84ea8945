/*
 * Reads one property of a technological operation. It works like the other property readers but
 * adds an IndexName argument. Execute casts the received object to TechnologicalOperationAccessor
 * and asks TechnologicalOperationPropertyManager for the value, passing the link name and index
 * name.
 */
using System.Activities;
using System.ComponentModel;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class TechnologicalOperationPropertyActivity : Base.TechnologicalObjectPropertyActivityBase, DOCs.Model.Macros.Flowchart.IIndexNameActivity
	{
		public static readonly string Name = "Получить свойство операции";

		public TechnologicalOperationPropertyActivity()
		{
			base.DisplayName = Name;
		}

		/// <summary>
		/// Индекс.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		public InArgument<string> IndexName { get; set; }

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalOperation;

		protected override object Execute(NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject, string actionString, string linkName)
		{
			// IndexName is evaluated on each execution and handed to GetPropertyValue as a final
			// argument, after linkName.
			var indexName = IndexName.Get(context);
			// When the manager returns false, ArgumentNullException naming actionString is thrown
			// instead of a value.
			if (Elements.TechnologicalOperationPropertyManager.GetPropertyValue(actionString, (ObjectModel.TechnologicalOperationAccessor)referenceObject, out object value, linkName, indexName))
				return value;
			else
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
