/*
 * Flowchart activity contract that exposes a reference as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IReferenceActivity
	{
		InArgument<string> Reference { get; set; }
	}
}
