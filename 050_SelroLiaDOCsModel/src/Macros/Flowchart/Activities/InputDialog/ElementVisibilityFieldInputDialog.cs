/*
 * Flowchart dialog step that shows or hides the dialog element named by FieldName, using a boolean
 * Value.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.ComponentModel;

using Resources.Strings;

using Extensions;
using SelroLia.DOCs.Resources.Strings;

/// <summary>
/// Определяет доступность элемента диалога.
/// </summary>
public sealed class ElementVisibilityFieldInputDialog : ValueFieldInputDialog
{
	public static readonly string ItemTypeName = Texts.ElementVisibilityText;

	public ElementVisibilityFieldInputDialog()
	{
		// Value starts as a literal true, so a new step makes the element visible unless the user
		// changes it.
		this.Value = new InArgument<bool>(true);
	}

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// значение видимости элемента.
	/// </summary>
	[DefaultValue(true)]
	public InArgument<bool> Value { get; set; }

	/// <inheritdoc />
	protected override void CacheMetadata(NativeActivityMetadata metadata)
	{
		metadata.VerifyArgument(this.Value, Texts.ValueText);

		base.CacheMetadata(metadata);
	}

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// The field name and the flag are both evaluated at run time and passed to
		// SetElementVisibility.
		this.InputDialog.SetElementVisibility(this.FieldName.Get(context), this.Value.Get(context));
	}
}
