/*
 * Creates a step inside a technological operation. Execute resolves the Object variable as a
 * TechnologicalOperationAccessor and reads the PrototypeObject accessor. It passes both to
 * CreateStep and returns whatever that produces as the activity's result.
 */
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class CreateStepInTechnologicalOperationActivity : Base.CreateChildrenObjectInTechnologicalObjectActivityBase
	{
		public static readonly string Name = "Создать переход в операции";

		public CreateStepInTechnologicalOperationActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// TechnologicalOperation here matches the cast of Object in Execute.
		/// </summary>
		protected override ObjectModel.Types.TechnologicalDefaultSupportedType ObjectDefaultType => ObjectModel.Types.TechnologicalDefaultSupportedType.TechnologicalOperation;

		protected override object Execute(System.Activities.CodeActivityContext context)
		{
			var technologicalOperationAccessor = (ObjectModel.TechnologicalOperationAccessor)context.GetObjectAccessorValue(Object);
			var prototypeObjectAccessor = context.GetObjectAccessorValue(PrototypeObject, false);
			return ObjectModel.Types.Extensions.TechnologicalOperationAccessorExtensions.CreateStep(technologicalOperationAccessor, prototypeObjectAccessor);
		}
	}
}
