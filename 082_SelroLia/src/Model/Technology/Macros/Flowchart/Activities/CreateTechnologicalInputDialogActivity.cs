/*
 * Creates a new technological input dialog for the class named in ClassObject. The constructor
 * registers a class-object constraint on the activity. Execute reads the class name, asks the
 * context's technology macro provider to build the dialog and returns that dialog as the
 * activity's result.
 */
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class CreateTechnologicalInputDialogActivity : CodeActivity<object>, IClassObjectActivity
	{
		public static readonly string Name = "Создать диалог ввода";

		[DefaultValue(null)]
		[Browsable(false)]
		public InArgument<string> ClassObject { get; set; }

		public CreateTechnologicalInputDialogActivity()
		{
			DisplayName = Name;
			Constraints.AddClassObject(this);
		}

		protected override object Execute(CodeActivityContext context)
		{
			var className = ClassObject.Get(context);
			return context.GetTechnologyMacroProvider().CreateTechnologyInputDialog(className);
		}
	}
}
