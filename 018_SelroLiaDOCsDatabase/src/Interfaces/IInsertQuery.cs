/*
 * Insert queries expose their table name and a settable IdentityReader.
 */
using SelroLia.DOCs.Database.ChangingData;

namespace SelroLia.DOCs.Database.Interfaces
{
	public interface IInsertQuery
	{
		IdentityReader IdentityReader { get; set; }

		string TableName { get; }
	}
}
