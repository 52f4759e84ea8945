/*
 * Turns a SelroLiaPageType filter into integers for the document's page-info query and wraps each
 * page it returns in SelroLiaPageInfo.
 */
namespace SelroLia.DOCs.Model.FilePreview.CADService.SelroLiaCadDocument
{
	using System.Linq;

	public static class CadDocumentExtensions
	{
		/// <summary>
		/// A null pageTypes is passed on as null, while a filter holding only Unknown becomes an
		/// empty array rather than null.
		/// </summary>
		public static SelroLiaPageInfo[] GetSelroLiaPagesInfo(this CadDocument document, SelroLiaPageType[] pageTypes = default)
		{
			//нельзя задавать SelroLiaPageType.Unknown, поэтому исключим его
			int[] pageTypeInt = (pageTypes is not null) ? pageTypes.Where(pt => pt != SelroLiaPageType.Unknown).Select(pt => (int)pt).ToArray() : null;

			return document.GetPagesInfo(pageTypeInt).Select(page => new SelroLiaPageInfo(page)).ToArray();
		}
	}
}
