namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.ComponentModel;
using System.Drawing.Design;

using Extensions;

using Resources.Strings;

/// <summary>
/// Добавляет в диалог область комментария.
/// </summary>
public sealed class CommentFieldInputDialog : ValueFieldInputDialog
{
	/// <summary>
	/// The comment text defaults to an empty string rather than null.
	/// </summary>
	public static readonly string ItemTypeName = Texts.CommentText;

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Текст комментария к полю.
	/// </summary>
	[DefaultValue("")]
	public InArgument<string> Comment { get; set; }

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// The field name and the comment text are passed together as one area.
		this.InputDialog.AddComment(this.FieldName.Get(context), this.Comment.Get(context));
	}
}
