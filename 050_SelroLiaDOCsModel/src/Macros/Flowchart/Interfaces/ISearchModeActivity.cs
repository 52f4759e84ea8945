/*
 * Lets a flowchart activity expose a string input argument named SearchMode.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface ISearchModeActivity
	{
		InArgument<string> SearchMode { get; set; }
	}
}
