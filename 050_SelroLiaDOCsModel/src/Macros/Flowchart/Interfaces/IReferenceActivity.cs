/*
 * Lets a flowchart activity expose a string input argument named Reference.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IReferenceActivity
	{
		InArgument<string> Reference { get; set; }
	}
}
