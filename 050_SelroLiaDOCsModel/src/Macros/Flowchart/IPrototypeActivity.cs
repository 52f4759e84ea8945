/*
 * Flowchart activity contract that exposes a prototype as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IPrototypeActivity
	{
		InArgument<string> Prototype { get; set; }
	}
}
