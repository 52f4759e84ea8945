/*
 * A native workflow activity that evaluates an optional child activity and stores its result into
 * the data-context property named by Variable. Execute either schedules Value with
 * OnActivityCompleted as its completion callback, or calls that method directly when there is no
 * child. The callback converts the result to the property's type and writes it into the data
 * context.
 */
using System;
using System.Activities;
using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Resources.Extensions;
using SelroLia.DOCs.Model.Plugins;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	[ActivityItem("EA1A4FB6-0A6B-4D65-801D-567BDAEE01CD", Group = ToolboxGroup.Common, NameRes = nameof(Texts.AssignValueToVariableText), DescriptionRes = nameof(Texts.AssignValueToVariableDescriptionText), IconFileName = "MAssign32.ico", IconSize = IconSize.Size32, ShowResult = false)]
	public sealed class AssignVariableActivity : CommentNativeActivity
	{
		/// <summary>
		/// Название данного действия
		/// </summary>
		public static readonly string Name = Texts.AssignValueToVariableText;

		public AssignVariableActivity()
		{
			DisplayName = Name;
		}

		/// <summary>
		/// Holds the name of the data-context variable to assign; CacheMetadata verifies it.
		/// </summary>
		[DefaultValue(null)]
		[VariableExpression]
		[Browsable(false)]
		public InArgument<string> Variable { get; set; }

		/// <summary>
		/// The child activity whose object result is assigned; when it is null, the variable
		/// receives a converted null.
		/// </summary>
		[DefaultValue(null)]
		[ActivityExpression]
		[Browsable(false)]
		public Activity<object> Value { get; set; }

        protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			metadata.VerifyVariable(Variable);

			base.CacheMetadata(metadata);
		}

		protected override void Execute(NativeActivityContext context)
		{
            if (Value == null)
            {
                // With no child to run, the callback is called directly, and its default result of
                // null is what gets assigned.
                OnActivityCompleted(context);
            }
            else
            {
                context.ScheduleActivity(Value, OnActivityCompleted);
            }
        }

		/// <summary>
		/// The optional parameters let the same method match the completion-callback signature and
		/// also serve the direct call from Execute.
		/// </summary>
		private void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance = null, object result = null)
		{
			try
			{
                var propertyDescriptor = context.GetProperty(Variable);
                // The raw result is converted to the property's declared type before the write.
                var propertyValue = TypeHelper.Convert(result, propertyDescriptor.PropertyType);

				// The value is written to context.DataContext, the same data context the property
				// descriptor was looked up through.
				propertyDescriptor.SetValue(context.DataContext, propertyValue);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
    }
}
