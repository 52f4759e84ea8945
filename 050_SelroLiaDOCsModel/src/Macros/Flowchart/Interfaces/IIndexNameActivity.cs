/*
 * Lets a flowchart activity expose a string input argument named IndexName.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IIndexNameActivity
	{
		InArgument<string> IndexName { get; set; }
	}
}
