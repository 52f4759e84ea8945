/*
 * Caller-side plugin REST request whose three strings Connection copies into the contract request.
 */
namespace SelroLia.CAD.Server.Model.Rest
{
    public sealed class Request
	{
		public string Id { get; set; }
		public string Format { get; set; }
		public string Data { get; set; }
	}
}
