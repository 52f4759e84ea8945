/*
 * Workflow activity that raises a named event on the object held in a variable and returns
 * nothing. The variable and the event name are both checked when metadata is cached. At run time
 * the accessor is required, and the event name is passed on exactly as given.
 */
using System;
using System.ComponentModel;
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
	public sealed class RaiseObjectEventActivity : CodeActivity
	{
		public static readonly string Name = Texts.RaiseEventText;

		public RaiseObjectEventActivity()
		{
			DisplayName = Name;
		}

		[Browsable(false)]
		[DefaultValue(null)]
		[VariableExpression]
		public InArgument<string> Object { get; set; }

		/// <summary>
		/// Reference is declared but not read in Execute.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(null)]
		public InArgument<string> Reference { get; set; }

		[DefaultValue(null)]
		public InArgument<string> EventName { get; set; }

		protected override void CacheMetadata(CodeActivityMetadata metadata)
		{
			metadata.VerifyAccessorVariable(Object, DefaultSupportedType.ReferenceObject, null, false);
			metadata.VerifyArgument(EventName, Texts.EventNameText, false);
			base.CacheMetadata(metadata);
		}

		protected override void Execute(CodeActivityContext context)
		{
			try
			{
				var referenceObject = ActivityDataHelper.GetObjectAccessorValue(context, Object, true);
				var eventName = EventName.Get(context);
				// Any exception thrown while raising the event is wrapped in ActivityException
				// below.
				referenceObject.RaiseObjectEvent(eventName);
			}
			catch (Exception ex)
			{
				throw new ActivityException(this, ex);
			}
		}
	}
}
