/*
 * Lets a flowchart activity expose a string input argument named SignatureType.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Interfaces
{
	public interface ISignatureType
	{
		InArgument<string> SignatureType { get; set; }
	}
}
