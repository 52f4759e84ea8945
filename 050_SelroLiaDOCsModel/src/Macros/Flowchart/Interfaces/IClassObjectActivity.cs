/*
 * Lets a flowchart activity expose a string input argument named ClassObject.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IClassObjectActivity
	{
		InArgument<string> ClassObject { get; set; }
	}
}
