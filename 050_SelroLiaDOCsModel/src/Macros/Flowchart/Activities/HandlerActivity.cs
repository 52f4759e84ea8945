/*
 * Root activity for an event handler whose body is an ActivityAction taking a sender of type T1
 * and arguments of type T2. The constructor creates the body with two named delegate arguments.
 * CacheMetadata rejects the activity when it has a parent and when either argument name is blank.
 * Execute reads Sender and Args from the flowchart macro context and schedules the body with them.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class HandlerActivity<T1, T2> : NativeActivity
		where T1 : class
		where T2 : class
	{
		public static readonly string Name = Strings.Texts.HandlerText;

		public HandlerActivity()
		{
			DisplayName = Name;

			// These names become the names of the body's delegate arguments, which is how
			// activities inside the body refer to the sender and arguments.
			string argument1Name = VariableDescription.GetCurrentVariableName(Strings.Texts.SenderText);
			string argument2Name = VariableDescription.GetCurrentVariableName(Strings.Texts.ArgumentsText);

			Body = new ActivityAction<T1, T2>()
			{
				DisplayName = Strings.Texts.ActionText,
				Argument1 = new DelegateInArgument<T1>(argument1Name),
				Argument2 = new DelegateInArgument<T2>(argument2Name)
			};
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[ActivityExpression]
		public ActivityAction<T1, T2> Body
		{
			get;
			set;
		}

		protected override void CacheMetadata(NativeActivityMetadata metadata)
		{
			// Any parent activity causes a validation error, so the handler can only sit at the
			// top of the workflow.
			if (metadata.Environment.Parent != null)
				metadata.AddValidationArgumentError(Strings.Messages.ActivityCouldNotBeAChildError);

			metadata.AddDelegate(Body);
			if (string.IsNullOrWhiteSpace(Body.Argument1.Name))
				metadata.AddValidationArgumentError(Strings.Texts.SenderText);

			if (string.IsNullOrWhiteSpace(Body.Argument2.Name))
				metadata.AddValidationArgumentError(Strings.Texts.ArgumentsText);

			base.CacheMetadata(metadata);
		}

		protected override void Execute(NativeActivityContext context)
		{
			// Without a handler there is nothing to schedule, and the activity completes at once.
			if (Body?.Handler == null)
				return;

			var macroContext = context.GetFlowchartMacroContext();
			// The as casts give null when the context's sender or arguments are not of T1 or T2,
			// so the body receives null instead of failing.
			var argument1 = macroContext.Sender as T1;
			var argument2 = macroContext.Args as T2;
			context.ScheduleAction(Body, argument1, argument2);
		}
	}
}
