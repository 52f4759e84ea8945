/*
 * Declares an interface of events for reporting an action's life to an output, plus the delegate
 * types those events use.
 */
using System;

namespace SelroLia.DOCs.Common.Helpers
{
	public interface IConsoleActionsOutput
	{
		event OnActionInactiveDelegate OnActionInactiveEventHandler;
		event OnActionStartedDelegate OnActionStartedEventHandler;
		event OnActionShowProgressDelegate OnActionShowProgressEventHandler;
		event OnActionHideProgressDelegate OnActionHideProgressEventHandler;
		event OnActionFinishedDelegate OnActionFinishedEventHandler;
		event OnActionFailedDelegate OnActionFailedEventHandler;
		Action UnsubscribeOutput { get; set; }
	}

	public delegate void OnActionInactiveDelegate(object sender, string message);
	/// <summary>
	/// Started and ShowProgress handlers return an object, while HideProgress, Finished and Failed
	/// take an object tag; with several subscribers, invoking a returning delegate yields only the
	/// last handler's result.
	/// </summary>
	public delegate object OnActionStartedDelegate(object sender, string message);
	public delegate object OnActionShowProgressDelegate(object sender, string progressBar, string message);
	public delegate void OnActionHideProgressDelegate(object sender, object tag);
	public delegate void OnActionFinishedDelegate(object sender, object tag);
	public delegate void OnActionFailedDelegate(object sender, object tag);
}
