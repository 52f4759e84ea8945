/*
 * Sort key for an object that orders by Designation first, then by Name, using string.CompareTo.
 * It looks up VersionInfo entries in sorted dictionaries.
 */
using System;

namespace SelroLia.Reporting.Bom.Versions
{
    public class VersionKey : IComparable<VersionKey>
    {
        public string Name;
        public string Designation;

        public int CompareTo(VersionKey other)
        {
            var res = Designation.CompareTo(other.Designation);
            if (res != 0) return res;

            res = Name.CompareTo(other.Name);
            return res;
        }
    }
}
