/*
 * Flowchart dialog step that adds a field for picking an object from a reference. At run time it
 * reads the field name, reference, default value and parameter, and turns the parameter into a
 * GUID string unless it is already a parameter expression. It then builds an optional filter and
 * chooses one of three AddSelectFromReference overloads, depending on whether a filter or handler
 * code is present.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

using System;
using System.Activities;
using System.ComponentModel;

using Resources.Strings;

using Classes;
using Extensions;
using Helpers;
using Model.Search;
using ObjectModel;
using Model;

/// <summary>
/// Добавляет в диалог элемент выбора объекта из справочника.
/// </summary>
public sealed class SelectFromReferenceFieldInputDialog : ValueFieldInputDialog, IReferenceActivity, IFilterActivity, IParameterActivity, ICodeActivity
{
	public static readonly string ItemTypeName = Texts.SelectObjectFromReferenceText;

	public SelectFromReferenceFieldInputDialog()
	{
		// Calls Constraints.AddReference with this step at construction, before any argument is
		// set.
		Constraints.AddReference(this);
	}

	public override string TypeName => ItemTypeName;

	/// <summary>
	/// Справочник выбора объекта.
	/// </summary>
	[Browsable(false)]
	[DefaultValue(null)]
	public InArgument<string> Reference { get; set; }

	/// <summary>
	/// Параметр, по которому ограничивается выбор.
	/// </summary>
	[Browsable(false)]
	[DefaultValue(null)]
	public InArgument<string> Parameter { get; set; }

	/// <summary>
	/// Значение элемента диалога по умолчанию.
	/// </summary>
	[DefaultValue(null)]
	public InArgument<object> DefaultValue { get; set; }

	/// <summary>
	/// Условие на отбор значений выбора.
	/// </summary>
	[DefaultValue(null)]
	[Browsable(false)]
	public InArgument<string> Filter { get; set; }

	/// <summary>
	/// Код обработчика события, происходящего при выборе значений.
	/// </summary>
	[Browsable(false)]
	[DefaultValue(null)]
	public InArgument<string> Code { get; set; }

	/// <inheritdoc />
	protected override void AddToDialog(NativeActivityContext context)
	{
		var fieldName = this.FieldName.Get(context);
		var referenceGuidOrString = this.Reference.Get(context);
		var objectValue = this.DefaultValue.Get(context);
		var parameter = this.Parameter.Get(context);

		string? parameterGuid = null;
		if (parameter is not null)
		{
			// A parameter that is already a parameter expression passes through unchanged. Any
			// other non-null text goes through DeSerilizeParameterGuid, and a null parameter
			// leaves parameterGuid null.
			parameterGuid = parameter.IsParameterExpression() ? parameter : parameter.DeSerilizeParameterGuid();
		}

		var filter = ExpressionHelper.GetFilter(context, this.Reference, this.Filter);
		var code = this.Code.Get(context);

		// With neither a filter nor code, the plain overload is used with Guid.Empty.
		if (filter is null && code is null)
		{
			this.InputDialog.AddSelectFromReference(fieldName, referenceGuidOrString, parameterGuid, objectValue, this.IsRequired, Guid.Empty);
			return;
		}

		// A filter without code uses the filter overload. When code is present, the handler
		// overload is used and the filter is not passed; for example, with both filter and code
		// set, control goes to the else branch.
		if (code is null)
		{
			this.InputDialog.AddSelectFromReference(
				fieldName,
				referenceGuidOrString,
				parameterGuid,
				objectValue,
				this.IsRequired,
				filter!,
				Guid.Empty);
		}
		else
		{
			var flowchartHandler = new ActivityEventHandler(code, context.GetMacroContext(), this.InputDialog);
			this.InputDialog.AddSelectFromReference(
				fieldName,
				referenceGuidOrString,
				parameterGuid,
				objectValue,
				this.IsRequired,
				flowchartHandler);
		}
	}
}
