/*
 * Flowchart dialog step that adds a block of displayed text to the input dialog, with a line
 * count.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.ComponentModel;

using Resources.Strings;

using Extensions;

/// <summary>
/// Добавляет в диалог область отображения текста.
/// </summary>
public sealed class TextFieldInputDialog : CommonFieldInputDialog
{
	public static readonly string ItemTypeName = Texts.Text;

	public TextFieldInputDialog()
	{
		// LineCount starts as a literal 1, matching its DefaultValue attribute.
		this.LineCount = new InArgument<int>(1);
	}

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Отображаемый текст.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<string> Text { get; set; }

	/// <summary>
	/// Количество строк.
	/// </summary>
	[DefaultValue(1)]
	public InArgument<int> LineCount { get; set; }

	/// <inheritdoc />
	protected sealed override void CacheMetadata(NativeActivityMetadata metadata)
	{
		// Text and LineCount are passed to VerifyArgument with their error texts before base
		// metadata is cached.
		metadata.VerifyArgument(this.Text, Texts.Text);
		metadata.VerifyArgument(this.LineCount, Texts.LineCountText);

		base.CacheMetadata(metadata);
	}

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// Both values are evaluated at run time and sent together to AddText.
		this.InputDialog.AddText(this.Text.Get(context), this.LineCount.Get(context));
	}
}
