/*
 * Root of a read action group at index 0: each call to Read appends a new table row and fills it
 * from the current record.
 */
using System.Data.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal class LinksRootAction : ReadActionGroup
    {
        public LinksRootAction(DynamicDataTable dataTable): base(0, dataTable)
        {
        }

        public void Read(DbDataReader reader)
        {
            int row = Table.AddRow();

            Read(reader, row);
        }
    }
}
