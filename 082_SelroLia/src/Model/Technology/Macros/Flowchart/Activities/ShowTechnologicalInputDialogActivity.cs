/*
 * Shows a technological input dialog and returns whatever the show call yields. CacheMetadata
 * validates InputDialog against the input-dialog accessor type. Execute resolves the variable,
 * casts it to TechnologyInputDialogAccessor and returns the result of ПоказатьДиалог as the
 * activity's value.
 */
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using Extensions = SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class ShowTechnologicalInputDialogActivity : CodeActivity<object>
	{
		public static readonly string Name = "Показать диалог ввода";

		/// <summary>
		/// Диалог ввода.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		[VariableExpression]
		public InArgument<string> InputDialog { get; set; }

		public ShowTechnologicalInputDialogActivity()
		{
			DisplayName = Name;
		}

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(InputDialog, TechnologicalDefaultSupportedType.TechnologicalInputDialog);

			base.CacheMetadata(metadata);
		}

		protected override object Execute(CodeActivityContext context)
		{
			// The direct cast throws InvalidCastException if the variable holds an accessor of a
			// different type.
			var technologyInputDialog = (TechnologyInputDialogAccessor)context.GetObjectAccessorValue(InputDialog);
			return technologyInputDialog.ПоказатьДиалог();
		}
	}
}
