/*
 * Returns null for a database NULL; otherwise returns the column read through GetDateTime.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System;
    using System.Data.Common;

    internal sealed class ValueReadActionNullableDateTime : ValueReadAction<DateTime?>
    {
        public override DateTime? Read(DbDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : new DateTime?(reader.GetDateTime(index));
        }
    }
}
