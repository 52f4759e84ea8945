/*
 * Creates an operation inside a technological process. Execute resolves the Object variable as a
 * TechnologicalProcessAccessor and reads the PrototypeObject accessor. It passes both to
 * CreateOperation and returns whatever that produces as the activity's result.
 */
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class CreateOperationInTechnologicalProcessActivity : Base.CreateChildrenObjectInTechnologicalObjectActivityBase
	{
		public static readonly string Name = "Создать операцию в техпроцессе";

		public CreateOperationInTechnologicalProcessActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// TechnologicalProcess here matches the cast of Object in Execute.
		/// </summary>
		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalProcess;

		protected override object Execute(System.Activities.CodeActivityContext context)
		{
			var technologicalProcessAccessor = (ObjectModel.TechnologicalProcessAccessor)context.GetObjectAccessorValue(Object);
			var prototypeObjectAccessor = context.GetObjectAccessorValue(PrototypeObject, false);
			return ObjectModel.Types.Extensions.TechnologicalProcessAccessorExtensions.CreateOperation(technologicalProcessAccessor, prototypeObjectAccessor);
		}
	}
}
