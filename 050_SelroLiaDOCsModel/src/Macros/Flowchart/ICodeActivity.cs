/*
 * Flowchart activity contract that exposes code text as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface ICodeActivity
	{
		InArgument<string> Code { get; set; }
	}
}
