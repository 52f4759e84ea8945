/*
 * Flowchart activity contract that exposes an operator as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IOperatorActivity
	{
		InArgument<string> Operator { get; set; }
	}
}
