/*
 * Flowchart dialog step that sets the input dialog's width and height from two integer arguments
 * at run time.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.ComponentModel;

using Extensions;

using Resources.Strings;

/// <summary>
/// Устанавливает размеры диалога.
/// </summary>
public sealed class DialogSizeFieldInputDialog : CommonFieldInputDialog
{
	public static readonly string ItemTypeName = Texts.DialogSizeText;

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Ширина диалога.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<int> Width { get; set; }

	/// <summary>
	/// Высоат диалога.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<int> Height { get; set; }

	/// <inheritdoc />
	protected sealed override void CacheMetadata(NativeActivityMetadata metadata)
	{
		// Both sizes are passed to VerifyArgument, each with its own error text, before base
		// metadata is cached.
		metadata.VerifyArgument(this.Width, Texts.WidthText);
		metadata.VerifyArgument(this.Height, Texts.HeightText);

		base.CacheMetadata(metadata);
	}

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// Width and Height are both evaluated in the current context and applied in a single
		// SetSize call.
		this.InputDialog.SetSize(this.Width.Get(context), this.Height.Get(context));
	}
}
