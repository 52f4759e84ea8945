/*
 * Flowchart activity contract that exposes its action as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IActionActivity
	{
		InArgument<string> Action { get; set; }
	}
}
