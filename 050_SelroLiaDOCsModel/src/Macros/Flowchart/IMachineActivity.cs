/*
 * Flowchart activity contract that exposes a machine as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IMachineActivity
	{
		InArgument<string> Machine { get; set; }
	}
}
