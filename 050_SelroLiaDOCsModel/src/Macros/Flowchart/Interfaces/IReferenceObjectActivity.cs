/*
 * Lets a flowchart activity expose a string input argument named ReferenceObject.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface IReferenceObjectActivity
	{
		InArgument<string> ReferenceObject { get; set; }
	}
}
