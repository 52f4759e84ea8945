/*
 * Caller-side plugin REST response that Connection fills from the contract response. The
 * status-only constructor sets the default used when the server returns nothing.
 */
namespace SelroLia.CAD.Server.Model.Rest
{
    public sealed class Response
	{
		public Response()
        {
        }

		public Response( ResponseStatus status )
        {
			Status = status;
        }

		public string Format { get; set; }
		public string Data { get; set; }

		public ResponseStatus Status { get; set; }
	}
}
