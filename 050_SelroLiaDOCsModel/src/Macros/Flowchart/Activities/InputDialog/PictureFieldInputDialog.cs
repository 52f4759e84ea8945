namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.ComponentModel;

using Resources.Strings;

using Classes;
using Extensions;
using Helpers;
using ObjectModel;
using ObjectModel.Types;

/// <summary>
/// Добавляет в поле диалога область отображения изображения.
/// </summary>
public sealed class PictureFieldInputDialog : CommonFieldInputDialog
{
	public static readonly string ItemTypeName = Texts.GeneralTypeImage;

	/// <summary>
	/// The picture takes one line unless a different count is set.
	/// </summary>
	public PictureFieldInputDialog()
	{
		this.LineCount = new InArgument<int>(1);
	}

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Объект, с которым связано поле.
	/// </summary>
	[Browsable(false)]
	[DefaultValue(null)]
	[VariableExpression]
	public InArgument<string> Object { get; set; }

	/// <summary>
	/// Путь к изображению в поле диалога.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<string> ImagePath { get; set; }

	/// <summary>
	/// Количество строк.
	/// </summary>
	[DefaultValue(1)]
	public InArgument<int> LineCount { get; set; }

	/// <inheritdoc />
	protected sealed override void CacheMetadata(NativeActivityMetadata metadata)
	{
		// Object must name a variable that holds a reference object.
		metadata.VerifyAccessorVariable(this.Object, DefaultSupportedType.ReferenceObject);
		metadata.VerifyArgument(this.LineCount, Texts.LineCountText);

		base.CacheMetadata(metadata);
	}

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// The object is read from the variable named by Object.
		var referenceObject = ActivityDataHelper.GetObjectAccessorValue(context, this.Object);
		// Both the object and the image path are passed to the dialog.
		this.InputDialog.AddPicture(referenceObject, this.ImagePath.Get(context), this.LineCount.Get(context));
	}
}
