/*
 * Lets a flowchart activity expose a string input argument named ObjectsList.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IObjectsListActivity
	{
		InArgument<string> ObjectsList { get; set; }
	}
}
