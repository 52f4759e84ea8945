/*
 * A plain response payload holding data text, its format and a response status.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	using SelroLia.DOCs.RPC;

	public class RestResponse
	{
		public virtual string Data { get; set; }

		public virtual string Format { get; set; }

		public virtual RestResponseStatus ResponseStatus { get; set; }
	}
}
