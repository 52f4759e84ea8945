/*
 * Records a table column that a sequence feeds, with a fixed name and column and a settable
 * primary-key flag. Blank names or columns are rejected with ArgumentNullException.
 */
namespace SelroLia.DOCs.Database.Sequences
{
    using System;
    using System.Diagnostics;
    using Common;

    [DebuggerDisplay("SequenceTable: Name='{Name}'; Column='{Column}'")]
    internal sealed class SequenceTable
    {
        public string Name { get; }

        public string Column { get; }

        public bool IsPrimaryKey { get; set; }

        public SequenceTable(string name, string column, bool isPrimaryKey)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrWhiteSpace(column))
            {
                throw new ArgumentNullException(nameof(column));
            }

            Name = name;
            Column = column;
            IsPrimaryKey = isPrimaryKey;
        }

        /// <summary>
        /// Two entries match when their flags are equal and their name and column agree ignoring
        /// case. Example: Orders with ID equals ORDERS with id.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SequenceTable item
                && item.IsPrimaryKey == IsPrimaryKey
                && string.Compare(item.Name, Name, StringComparison.OrdinalIgnoreCase) == 0
                && string.Compare(item.Column, Column, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// IsPrimaryKey feeds both equality and this hash. Changing it while the instance sits in a
        /// hash set or serves as a dictionary key makes it unfindable there.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name.GetHashCode() << 16) ^ (Column.GetHashCode() << 2) ^ IsPrimaryKey.GetHashCode();
        }

        public override string ToString()
        {
            // Puts BoolHelper's text for the flag in brackets, then joins the name and column with
            // " @ ".
            return '[' + BoolHelper.AsCheckable(IsPrimaryKey) + "] " + Name + " @ " + Column;
        }
    }
}
