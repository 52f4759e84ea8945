/*
 * Server error whose message is formatted with the table name, using the TableExistsError fault
 * type.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	public class TableExistsException : ServerErrorException
	{
		public TableExistsException(string tableName)
			: base(string.Format(Messages.TableAlreadyExists, tableName), FaultType.TableExistsError)
		{
		}
	}
}
