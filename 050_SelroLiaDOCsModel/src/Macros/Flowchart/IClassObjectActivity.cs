/*
 * Flowchart activity contract that exposes a class object as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IClassObjectActivity
	{
		InArgument<string> ClassObject { get; set; }
	}
}
