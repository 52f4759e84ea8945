/*
 * Reads one property of a technological process. It works like the other property readers but adds
 * an IndexName argument. Execute casts the received object to TechnologicalProcessAccessor and
 * asks TechnologicalProcessPropertyManager for the value, passing the link name and index name.
 */
using System.Activities;
using System.ComponentModel;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class TechnologicalProcessPropertyActivity : Base.TechnologicalObjectPropertyActivityBase, DOCs.Model.Macros.Flowchart.IIndexNameActivity
	{
		public static readonly string Name = "Получить свойство техпроцесса";

		public TechnologicalProcessPropertyActivity()
		{
			base.DisplayName = Name;
		}

		/// <summary>
		/// Индекс.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		public InArgument<string> IndexName { get; set; }

		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalProcess;

		protected override object Execute(NativeActivityContext context, DOCs.Model.Macros.ObjectModel.ObjectAccessor referenceObject, string actionString, string linkName)
		{
			// IndexName is evaluated on each execution and handed to GetPropertyValue as a final
			// argument, after linkName.
			var indexName = IndexName.Get(context);
			// When the manager returns false, ArgumentNullException naming actionString is thrown
			// instead of a value.
			if (Elements.TechnologicalProcessPropertyManager.GetPropertyValue(actionString, (ObjectModel.TechnologicalProcessAccessor)referenceObject, out object value, linkName, indexName))
				return value;
			else
				throw new System.ArgumentNullException(nameof(actionString));
		}
	}
}
