/*
 * Selects BOM rows by comparing an object's quantity across document versions, with the owner
 * helper resolving each row's version and its key into ObjectVersions. Name picks the mode: the
 * constant-data group takes objects whose quantities are all equal, the variable-data group takes
 * those that differ, and any other name is treated as a version designation that takes differing
 * objects belonging to that version. FormB replaces all of this with a base-version test.
 * Processed flags in the shared VersionInfo entries let an object match once per group, so
 * ObjectVersions, Versions and BaseVersion must be set before Match is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.Reporting.Bom.Resources;

namespace SelroLia.Reporting.Bom.Versions
{
    public class VersionGroup : IBomGroup
    {
        public VersionGroup(BaseGroupGeneratorHelper owner)
        {
            this.Owner = owner ?? throw new ArgumentNullException("owner");
            this.Name = string.Empty;
            Children = new List<IBomGroup>();
        }

        public BaseGroupGeneratorHelper Owner { get; set; }
        public SortedDictionary<VersionKey, VersionInfo> ObjectVersions { get; set; }
        public VersionDesignation BaseVersion { get; set; }
        public List<VersionDesignation> Versions { get; set; }
        public string Litera { get; set; }
        public bool FormB { get; set; }
        public string Header { get; set; }
        /// <summary>
        /// Returns Litera formatted through the VersionLitera resource text, or an empty string
        /// when Litera is null.
        /// </summary>
        public string GetVersionLitera()
        {
            if (Litera != null)
                return string.Format(Texts.VersionLitera, Litera);

            return string.Empty;
        }

        /// <summary>
        /// When true, Match only tests rows and leaves the Processed flags untouched, so calls can
        /// be repeated with the same outcome.
        /// </summary>
        public bool ReadOnly { get; set; }

        public bool Match(DataRow row)
        {
            if (FormB)
            {
                DataRow versionRow = this.Owner.GetRecordVersion(row);
                VersionDesignation version = this.Owner.GetVersion(versionRow, this.BaseVersion);
                VersionKey key = this.Owner.GetVersionKey(row);
                VersionInfo versionInfo = this.ObjectVersions[key];
                // In FormB a row matches when it belongs to the base version or is absent from the
                // base version.
                if (version.FullDesignation == this.BaseVersion.FullDesignation || versionInfo.Quantity[this.Versions.FindIndex(v => v.FullDesignation == this.BaseVersion.FullDesignation)] <= double.MinValue)
                {
                    return true;
                }
                return false;
            }

            VersionKey key2 = this.Owner.GetVersionKey(row);
            VersionInfo versionInfo2 = this.ObjectVersions[key2];

            if (string.Compare(this.Name, Texts.VersionConstantDataGroup) == 0)
            {
                // Processed[0] marks the whole object as already placed in this group; for
                // quantities 2, 2, 2 the first row matches and sets it, and a later row with the
                // same key returns false.
                if (versionInfo2.Processed[0])
                    return false;

                bool sameQ = versionInfo2.Quantity.All(q => q == versionInfo2.Quantity[0]);
                if (!ReadOnly && sameQ)
                    versionInfo2.Processed[0] = true;

                return sameQ;
            }

            //если количество объекта различается в версиях, то это переменные исходные данные.
            if (string.Compare(this.Name, Texts.VersionVariableDataGroup) == 0)
            {
                // Unlike the other branches this one sets no flag, so every row of a varying
                // object matches.
                return versionInfo2.Quantity.Any(q => q != versionInfo2.Quantity[0]);
            }

            DataRow versionRow2 = this.Owner.GetRecordVersion(row);
            VersionDesignation version2 = this.Owner.GetVersion(versionRow2, this.BaseVersion);
            int versionIndex = this.Versions.FindIndex(x => x.FullDesignation == version2.FullDesignation);

            // The flag is per version index, so a varying object can appear once in each version's
            // group; with quantities 2, 3 and a row in the second version, index 1 is checked and
            // then set.
            if (versionInfo2.Processed[versionIndex])
                return false;

            if (this.Name!= version2.FullDesignation)
                return false;

            var res = versionInfo2.Quantity.Any(q => q != versionInfo2.Quantity[0]);
            if (!ReadOnly && res)
                versionInfo2.Processed[versionIndex] = true;

            return res;
        }

        public string GetName(DataRow row)
        {
            return this.Name;
        }

        public string Name { get; set; }
        public string Tag => this.Owner.Properties.GroupBomTag;
        public string OutputName => this.Name;
        public bool AllowGroupByParameter => false;
        public bool OutputGroupHeader => false;

        public bool UniteRecords => false;

        public List<IBomGroup> Children { get; set; }
        IEnumerable<IBomGroup> IBomGroup.Children => Children.Cast<IBomGroup>();
        public bool IsRelation => false;
        public bool IsChildObjectsList => false;
        public IBomGroup ParentGroup => null;
        public bool ContainsColumn(string columnTag)
        {
            return false;
        }
        
        public bool FillPositions => false;
        public int PositionStep => 0;
        public int FirstPosition => 0;
    }
}
