/*
 * Carries the pieces of an activity event: a code string, the macro context and the sender. A null
 * context or sender is rejected at construction, and IsEmpty treats null or whitespace-only code
 * as empty.
 */
using System;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	public class ActivityEventHandler
	{
		public ActivityEventHandler(string code, MacroContext context, object sender)
		{
			Code = code;
			Context = context ?? throw new ArgumentNullException(nameof(context));
			Sender = sender ?? throw new ArgumentNullException(nameof(sender));
		}

		public string Code { private set; get; }
		public MacroContext Context { private set; get; }
		public object Sender { private set; get; }

		public bool IsEmpty => string.IsNullOrWhiteSpace(Code);
	}
}
