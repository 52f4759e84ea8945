/*
 * Lets a flowchart activity expose a string input argument named Link.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface ILinkActivity
	{
		InArgument<string> Link { get; set; }
	}
}
