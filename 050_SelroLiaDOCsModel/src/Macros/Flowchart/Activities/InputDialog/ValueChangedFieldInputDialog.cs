namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.ComponentModel;

using Classes;
using Extensions;
using Resources.Strings;

/// <summary>
/// Добавляет в поле диалога обработчик события изменения этого поля.
/// </summary>
public sealed class ValueChangedFieldInputDialog : CommonFieldInputDialog, ICodeActivity
{
	public static readonly string ItemTypeName = Texts.ValueChangedText;

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Код обработчика события.
	/// </summary>
	[Browsable(false)]
	[DefaultValue(null)]
	public InArgument<string> Code { get; set; }

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// The handler is built from the Code argument even if it evaluates to null.
		var flowchartHandler = new ActivityEventHandler(this.Code.Get(context), context.GetMacroContext(), this.InputDialog);
		// The dialog holds a single change handler, so a later activity of this kind replaces an
		// earlier one.
		this.InputDialog.FieldValueChangedFlowchartHandler = flowchartHandler;
	}
}
