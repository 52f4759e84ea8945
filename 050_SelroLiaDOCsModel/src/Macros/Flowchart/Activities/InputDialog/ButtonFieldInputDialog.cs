namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.ComponentModel;

using Resources.Strings;

using Classes;
using Extensions;

/// <summary>
/// Добавляет кнопку в диалоге.
/// </summary>
public sealed class ButtonFieldInputDialog : ValueFieldInputDialog, ICodeActivity
{
	public static readonly string ItemTypeName = Texts.ButtonText;

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Код обработчика события, происходящего при нажатии кнопки.
	/// </summary>
	[Browsable(false)]
	[DefaultValue(null)]
	public InArgument<string> Code { get; set; }

	/// <summary>
	/// Ширина кнопки.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<int?> Width { get; set; }

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// The handler is always created, even when Code evaluates to null.
		var flowchartHandler = new ActivityEventHandler(this.Code.Get(context), context.GetMacroContext(), this.InputDialog);
		// A null width is passed through unchanged.
		this.InputDialog.AddButton(this.FieldName.Get(context), flowchartHandler, this.Width.Get(context));
	}
}
