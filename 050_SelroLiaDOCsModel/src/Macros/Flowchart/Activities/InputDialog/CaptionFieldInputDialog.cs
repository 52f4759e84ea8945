/*
 * Flowchart dialog step that sets the input dialog's caption from the Caption argument when the
 * step runs.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.ComponentModel;

using Extensions;

using Resources.Strings;

/// <summary>
/// Задаёт заголовок диалога.
/// </summary>
public sealed class CaptionFieldInputDialog : FieldInputDialog
{
	public static readonly string ItemTypeName = Texts.CaptionText;

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Заголовок диалога.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<string> Caption { get; set; }

	/// <inheritdoc />
	protected override void CacheMetadata(NativeActivityMetadata metadata)
	{
		// Caption is passed to VerifyArgument with its error text before the base class caches its
		// own metadata.
		metadata.VerifyArgument(this.Caption, Texts.CaptionText);

		base.CacheMetadata(metadata);
	}

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// The caption is evaluated in the current activity context only at run time.
		this.InputDialog.Caption = this.Caption.Get(context);
	}
}
