/*
 * Flowchart dialog step that adds a field group to the input dialog, named by the FieldName
 * argument.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;

using Resources.Strings;

using Extensions;

/// <summary>
/// Добавляет в диалог группировку полей.
/// </summary>
public sealed class GroupFieldInputDialog : ValueFieldInputDialog
{
	public static readonly string ItemTypeName = Texts.Group;

	public override string TypeName => ItemTypeName;

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		var name = this.FieldName.Get(context);
		// The name is evaluated once at run time and passed unchanged to AddGroup.
		this.InputDialog.AddGroup(name);
	}
}
