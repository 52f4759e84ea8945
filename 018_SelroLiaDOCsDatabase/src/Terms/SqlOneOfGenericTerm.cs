/*
 * SQL Server form of the value-set term: it keeps the base square brackets for table and column
 * names and renders through the base logic. Cloning rebuilds it from the same field, type, size
 * and values. GetText throws when no database is given.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Interfaces;

namespace SelroLia.DOCs.Database.Terms
{
    [DatabasePlatform(DatabaseEngine.MSSQL2008R2_Plus)]
    public sealed class SqlOneOfGenericTerm<T> : PlatformOneOfTerm<T>, IInitializedQueryItem
    {
        internal SqlOneOfGenericTerm(string fieldName, ParameterTypeId fieldType, int fieldSize, ICollection<T> values)
            : base(fieldName, fieldType, fieldSize, values)
        {
        }

        protected override PlatformOneOfTerm<T> CreateClone()
        {
            return new SqlOneOfGenericTerm<T>(this.Field, this.FieldType, this.FieldSize, this.ValuesCore);
        }

        internal override bool GetText(DatabaseGateway database, StringBuilder builder)
        {
            if (database == null)
                throw new ArgumentNullException(nameof(database));

            this.InternalBuildText(builder, database.ValuesManager);
            return true;
        }
    }
}
