/*
 * Flowchart activity contract that exposes an index name as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IIndexNameActivity
	{
		InArgument<string> IndexName { get; set; }
	}
}
