/*
 * Flowchart activity contract that exposes a link as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface ILinkActivity
	{
		InArgument<string> Link { get; set; }
	}
}
