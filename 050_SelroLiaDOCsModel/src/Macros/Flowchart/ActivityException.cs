/*
 * Wraps an exception raised inside a workflow activity, with a message built from a resource
 * format string and the activity's ToString.
 */
using System;
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	[Serializable]
	public sealed class ActivityException : Exception
	{
		public ActivityException(Activity activity, Exception innerException)
			: base(String.Format(Resources.Strings.Messages.ErrorInActivity, activity.ToString()), innerException)
		{
		}
	}
}
