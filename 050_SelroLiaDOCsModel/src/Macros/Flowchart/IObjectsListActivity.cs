/*
 * Flowchart activity contract that exposes an objects list as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IObjectsListActivity
	{
		InArgument<string> ObjectsList { get; set; }
	}
}
