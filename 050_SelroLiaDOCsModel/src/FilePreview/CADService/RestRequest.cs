/*
 * A plain request payload holding an id, data text and its format.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService
{
	public class RestRequest
	{
		public virtual string Id { get; set; }

		public virtual string Data { get; set; }

		public virtual string Format { get; set; }
	}
}
