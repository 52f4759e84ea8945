/*
 * Flowchart activity contract that exposes a signature type as a string input argument.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface ISignatureType
	{
		InArgument<string> SignatureType { get; set; }
	}
}
