/*
 * Evaluates the Message child activity and then stops the workflow by throwing a MacroException
 * that carries the message text. Execute only schedules the child; the completion callback raises
 * the exception, so this activity never completes normally.
 */
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	#region Error Message Activity

	public sealed class ShowErrorMessageActivity : NativeActivity
	{
		public static readonly string Name = Strings.Texts.ShowErrorMessageText;

		public ShowErrorMessageActivity()
		{
			DisplayName = Name;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[ActivityExpression]
		public Activity<object> Message
		{
			get;
			set;
		}

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			metadata.VerifyActivity(Message, Strings.Texts.TextMessageText);

			base.CacheMetadata(metadata);
		}

		protected override void Execute(NativeActivityContext context)
		{
			// The message is produced by a child activity, so it must be scheduled and read in the
			// callback instead of being read here.
			context.ScheduleActivity<object>(Message, OnActivityMessageCompleted);
		}

		private void OnActivityMessageCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
		{
			// A null result gives an empty message; any other value uses its ToString text.
			string message = result?.ToString() ?? string.Empty;
			throw new MacroException(message, null);
		}
	}

	#endregion
}
