/*
 * Carries what a field filter needs to add its terms: the query under construction, its term
 * blocks, the database gateway, the search term and the value to match.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Server.Mail
{
	public class ReaderFieldFilterArgs
	{
		public bool IsExtendedData { get; set; }
		public bool IsXmlDataType { get; set; }
		public int UserID { get; set; }
		public DatabaseGateway Database { get; set; }
		public SelectQueryBuilder Query { get; set; }
		public TermBlock TermBlock { get; set; }
		public TermBlock FilterANDBlock { get; set; }
		public TermBlock FilterORBlock { get; set; }
		public SearchTerm SearchTerm { get; set; }
		public ParameterTypeId ParameterType { get; set; }
		public MailSearchField Field { get; set; }
		public OperandField FirstOperand { get; set; }
		/// <summary>
		/// Filters may overwrite this. StatusFilter turns a single value into an int, and ToFilter
		/// can replace it with a one-item List&lt;int&gt;.
		/// </summary>
		public object Value { get; set; }
	}
}
