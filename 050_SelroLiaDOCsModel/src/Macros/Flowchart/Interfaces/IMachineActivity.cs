/*
 * Lets a flowchart activity expose a string input argument named Machine.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IMachineActivity
	{
		InArgument<string> Machine { get; set; }
	}
}
