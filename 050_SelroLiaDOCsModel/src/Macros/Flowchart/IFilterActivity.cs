/*
 * Flowchart activity contract that exposes a filter as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IFilterActivity
	{
		InArgument<string> Filter { get; set; }
	}
}
