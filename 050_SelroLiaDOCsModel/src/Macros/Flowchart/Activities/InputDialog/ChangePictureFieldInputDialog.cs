/*
 * Flowchart dialog step that replaces an image in the input dialog. At run time it gets the
 * accessor for the bound object, then passes the image index, that accessor and the image path to
 * ChangePicture.
 */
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
/// Заменяет изображение в поле диалога.
/// </summary>
public sealed class ChangePictureFieldInputDialog : CommonFieldInputDialog
{
	public static readonly string ItemTypeName = Texts.ChangePictureText;

	public ChangePictureFieldInputDialog()
	{
		// Index starts as a literal 0, so a newly placed step already has an Index value before
		// any user input.
		this.Index = new InArgument<int>(0);
	}

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Номер заменяемого изображения.
	/// </summary>
	[DefaultValue(0)]
	public InArgument<int> Index { get; set; }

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

	/// <inheritdoc />
	protected sealed override void CacheMetadata(NativeActivityMetadata metadata)
	{
		// Object is checked against DefaultSupportedType.ReferenceObject, and Index is passed to
		// VerifyArgument, before base metadata is cached.
		metadata.VerifyAccessorVariable(this.Object, DefaultSupportedType.ReferenceObject);
		metadata.VerifyArgument(this.Index, Texts.IndexText);

		base.CacheMetadata(metadata);
	}

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		// Object is bound to a variable expression, so its value is read through
		// ActivityDataHelper rather than a plain Get.
		var referenceObject = ActivityDataHelper.GetObjectAccessorValue(context, this.Object);

		this.InputDialog.ChangePicture(this.Index.Get(context), referenceObject, this.ImagePath.Get(context));
	}
}
