/*
 * Lets a flowchart activity expose a string input argument named Code.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface ICodeActivity
	{
		InArgument<string> Code { get; set; }
	}
}
