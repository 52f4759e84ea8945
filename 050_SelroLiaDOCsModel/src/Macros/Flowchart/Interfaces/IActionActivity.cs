/*
 * Lets a flowchart activity expose a string input argument named Action.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IActionActivity
	{
		InArgument<string> Action { get; set; }
	}
}
