/*
 * Flowchart activity contract that exposes a search mode as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface ISearchModeActivity
	{
		InArgument<string> SearchMode { get; set; }
	}
}
