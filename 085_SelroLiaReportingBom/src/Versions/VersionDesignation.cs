/*
 * Version designation ordered only by its Version string, using mixed comparison. A null other
 * sorts before this instance.
 */
using System;

namespace SelroLia.Reporting.Bom.Versions
{
    public class VersionDesignation : IComparable<VersionDesignation>
    {
        public string FullDesignation { get; set; }
        public string Version { get; set; }
        public string Litera { get; set; }
        public int CompareTo(VersionDesignation other)
        {
            if (other == null)
                return 1;
            return CompareHelper.CompareMixed(Version, other.Version, true);
        }
    }
}
