/*
 * Flowchart activity contract that exposes a parameter as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IParameterActivity
	{
		InArgument<string> Parameter { get; set; }
	}
}
