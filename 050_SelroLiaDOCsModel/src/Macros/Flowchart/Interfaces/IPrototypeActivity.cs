/*
 * Lets a flowchart activity expose a string input argument named Prototype.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IPrototypeActivity
	{
		InArgument<string> Prototype { get; set; }
	}
}
