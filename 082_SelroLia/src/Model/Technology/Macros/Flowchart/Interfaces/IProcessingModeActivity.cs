/*
 * Gives a workflow activity a string InArgument for the processing mode, which is evaluated at run
 * time.
 */
using System.Activities;

namespace SelroLia.Model.Technology.Macros.Flowchart.Interfaces
{
	public interface IProcessingModeActivity
	{
		InArgument<string> ProcessingMode { get; set; }
	}
}
