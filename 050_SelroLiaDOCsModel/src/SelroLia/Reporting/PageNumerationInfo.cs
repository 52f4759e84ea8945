using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.Reporting
{
	/// <summary>
	/// The page count of one document of a set of reports and the names of the variables that
	/// take its page numbers.
	/// </summary>
	[Serializable]
	public class PageNumerationInfo
	{
		/// <summary>
		/// The document's report file path.
		/// </summary>
		public String DocumentId { get; set; }

		public String CurrentPageNumberTag { get; set; }

		public String TotalPagesTag { get; set; }

		public Int32 TotalPages { get; set; }
	}

	/// <summary>
	/// The documents of a set of reports in the order they were generated; pages are numbered
	/// through the whole set.
	/// </summary>
	[Serializable]
	public class PageNumerationInfoCollection : List<PageNumerationInfo>
	{
		/// <summary>
		/// Records a document; a document already recorded gets the new values in its place.
		/// </summary>
		public void AddNumerationInfo(String documentId, String currentPageNumberTag, String totalPagesTag, Int32 totalPages)
		{
			var info = this.FirstOrDefault(o => o.DocumentId == documentId);
			if (info == null)
			{
				info = new PageNumerationInfo { DocumentId = documentId };
				Add(info);
			}

			info.CurrentPageNumberTag = currentPageNumberTag;
			info.TotalPagesTag = totalPagesTag;
			info.TotalPages = totalPages;
		}

		/// <summary>
		/// The number of the pages before the document: its first page is this number plus one.
		/// A document not recorded counts all pages.
		/// </summary>
		public Int32 GetFirstPageNumberInDocument(String documentId)
		{
			return this.TakeWhile(o => o.DocumentId != documentId).Sum(o => o.TotalPages);
		}
	}
}
