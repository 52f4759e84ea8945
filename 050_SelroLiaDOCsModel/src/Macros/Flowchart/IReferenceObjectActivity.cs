/*
 * Flowchart activity contract that exposes a reference object as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IReferenceObjectActivity
	{
		InArgument<string> ReferenceObject { get; set; }
	}
}
