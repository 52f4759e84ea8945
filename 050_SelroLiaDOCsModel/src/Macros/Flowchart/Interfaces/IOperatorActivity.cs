/*
 * Lets a flowchart activity expose a string input argument named Operator.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IOperatorActivity
	{
		InArgument<string> Operator { get; set; }
	}
}
