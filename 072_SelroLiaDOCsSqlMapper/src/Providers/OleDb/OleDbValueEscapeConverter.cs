/*
 * Turns CLR values into SQL literal text for OleDb statements, overriding the base converter's
 * method for each value type.
 */
using System;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
    internal sealed class OleDbValueEscapeConverter : ValueEscapeConverter
    {
        public OleDbValueEscapeConverter(Database database) : base(database)
        {
        }

        public override string Escape(bool value)
        {
            // Booleans become the numeric literals 1 and 0, not keywords.
            return value ? "1" : "0";
        }

        public override string Escape(string value)
        {
            // Carriage returns are removed only when the text also holds a line feed, so "a\r\nb"
            // becomes "ab".
            if (value != null && value.IndexOf('\n') > -1)
                value = value.Replace("\n", null).Replace("\r", null);
            // Doubling single quotes keeps the text inside one literal: O'Neil becomes 'O''Neil'.
            if (value != null)
                value = value.Replace("'", "''");
            // A null value concatenates as empty, giving ''.
            return "'" + value + "'";
        }

        public override string Escape(DateTime value)
        {
            return value.ToString();
        }

        public override string Escape(TimeSpan value)
        {
            // The default ToString form is wrapped in quotes.
            return "'" + value.ToString() + "'";
        }

        public override string Escape(Guid value)
        {
            return "'" + value.ToString() + "'";
        }

        public override string Escape(byte[] value)
        {
            return "byte[]";
        }
    }
}
