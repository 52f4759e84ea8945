/*
 * PostgreSQL form of the value-set term: it reuses the base rendering and table handling but
 * quotes table and column names with double quotes instead of square brackets. Cloning rebuilds
 * the term from the same field, type, size and values. GetText needs a database for its values
 * manager and throws without one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Terms
{
    [DatabasePlatform(DatabaseEngine.PostgreSql)]
    public sealed class PgOneOfGenericTerm<T> : PlatformOneOfTerm<T>, IInitializedQueryItem
    {
        internal PgOneOfGenericTerm(string fieldName, ParameterTypeId fieldType, int fieldSize, ICollection<T> values)
            : base(fieldName, fieldType, fieldSize, values)
        {
        }

        protected override string LeftBracket => "\"";

        protected override string RightBracket => "\"";

        protected override PlatformOneOfTerm<T> CreateClone()
        {
            return new PgOneOfGenericTerm<T>(this.Field, this.FieldType, this.FieldSize, this.ValuesCore);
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
