/*
 * Flowchart dialog step that adds a drop-down list to the input dialog. It takes the list values,
 * the default value and the required flag from the step.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using SelroLia.DOCs.Resources.Strings;

using Extensions;

/// <summary>
/// Добавляет выпадающий список в диалоге.
/// </summary>
public sealed class SelectFromListFieldInputDialog : ValueFieldInputDialog
{
	public static readonly string ItemTypeName = Texts.SelectFromListText;

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Значение элемента диалога по умолчанию.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<object> DefaultValue { get; set; }

	/// <summary>
	/// Список доступных значений.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<IEnumerable<object>> Values { get; set; }

	/// <inheritdoc />
	protected override void CacheMetadata(NativeActivityMetadata metadata)
	{
		// This checks only that Values is bound; a bound expression can still produce null at run
		// time.
		if (this.Values is null)
		{
			metadata.AddValidationArgumentError(Texts.ValuesText);
		}

		base.CacheMetadata(metadata);
	}

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		var values = this.Values.Get(context);

		// ToArray copies the sequence once for the dialog, and throws ArgumentNullException if
		// Values evaluated to null.
		this.InputDialog.AddSelectFromList(
			this.FieldName.Get(context),
			this.DefaultValue.Get(context),
			this.IsRequired,
			values.ToArray());
	}
}
