/*
 * Flags for what to create for a table; Default is 7, combining table, indexes and foreign keys.
 */
using System;

namespace SelroLia.DOCs.Database.Structure.TableModel
{
    [Flags]
    public enum TableInfoCreateOptions
    {
        Default = CreateTable | CreateIndexes | CreateForeignKeys,
        CreateTable = 0x01,
        CreateIndexes = 0x02,
        CreateForeignKeys = 0x04,
        None = 0x0
    }
}
