/*
 * Sets the title of a technological input dialog from a flowchart macro. CacheMetadata validates
 * InputDialog against the input-dialog accessor type and registers Caption as a child activity
 * before the base metadata is collected. Execute only schedules Caption, and the completion
 * callback does the work: it resolves the dialog from the context and writes the callback's result
 * into the dialog's Заголовок property. The title is therefore assigned only after Caption has
 * finished.
 */
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Macros.Flowchart.Extensions;
using SelroLia.Model.Technology.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.ObjectModel.Types;
using Extensions = SelroLia.Model.Technology.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
	public sealed class AssignCaptionTechnologicalInputDialogActivity : NativeActivity
	{
		public static readonly string Name = "Установить заголовок диалога ввода";

		/// <summary>
		/// Диалог ввода.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		[VariableExpression]
		public InArgument<string> InputDialog { get; set; }

		/// <summary>
		/// Заголовок.
		/// </summary>
		[DefaultValue(null)]
		[Browsable(false)]
		[ActivityExpression]
		public Activity<object> Caption { get; set; }

		public AssignCaptionTechnologicalInputDialogActivity()
		{
			DisplayName = Name;
		}

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(InputDialog, TechnologicalDefaultSupportedType.TechnologicalInputDialog);
			metadata.VerifyActivity(Caption, Texts.CaptionText, false);

			base.CacheMetadata(metadata);
		}

		protected override void Execute(NativeActivityContext context)
		{
			context.ScheduleActivity(Caption, OnActivityCaptionCompleted);
		}

		private void OnActivityCaptionCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
		{
			var technologyInputDialog = (TechnologyInputDialogAccessor)context.GetObjectAccessorValue(InputDialog);
			// A null result gives a null title, and any other value goes through ToString, so a
			// result of 5 sets the title "5".
			var title = result?.ToString();
			technologyInputDialog.Заголовок = title;
		}
	}
}
