/*
 * Lets a flowchart activity expose a string input argument named Filter.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IFilterActivity
	{
		InArgument<string> Filter { get; set; }
	}
}
