/*
 * Attribute that gives a property or field an alternative name for a database engine; it can be
 * repeated so that each engine gets its own alias.
 */
using System;

namespace SelroLia.DOCs.Common
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class AliasByPlatform : Attribute
    {
        public readonly DatabaseEngine DatabaseEngine;
        public readonly string Alias;

        public AliasByPlatform(DatabaseEngine databaseEngine, string alias)
        {
            DatabaseEngine = databaseEngine;
            Alias = alias;
        }
    }

}
