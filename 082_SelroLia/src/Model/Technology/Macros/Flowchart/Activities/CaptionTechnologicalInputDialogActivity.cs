/*
 * Reads the title of a technological input dialog and returns it as the activity's result.
 * CacheMetadata validates InputDialog against the input-dialog accessor type before the base
 * metadata is collected. Execute then resolves that variable from the context, casts it to
 * TechnologyInputDialogAccessor and returns its Заголовок property unchanged.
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
	public sealed class CaptionTechnologicalInputDialogActivity : CodeActivity<object>
	{
		public static readonly string Name = "Получить заголовок диалога ввода";

		/// <summary>
		/// Диалог ввода.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		[VariableExpression]
		public InArgument<string> InputDialog { get; set; }

		public CaptionTechnologicalInputDialogActivity()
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
			return technologyInputDialog.Заголовок;
		}
	}
}
