/*
 * Decides shortened cell text for a group table row by comparing it with the previous row. A
 * repeated position becomes blank. For a row whose base designation repeats and whose version is
 * non-empty, the designation is replaced by spaces about as wide as the base followed by the
 * version. Returning false leaves the cell to default formatting.
 */
using System;
using System.Data;

using SelroLia.Reporting.Bom;

namespace SelroLia.Reporting.CAD.Versions
{
    internal static class GroupTableCellFormatter
    {
        public static Boolean TryFormatCellValue(DataRow row, DataRow previousRow, DataColumn column, out string cellValue)
        {
            cellValue = null;
            // The first row has nothing to compare with and always keeps its default text.
            if (previousRow == null)
            {
                return false;
            }
            if (column.ColumnName == "ab34ef56-6c68-4e23-a532-dead399b2f2e")
            {
                // A DBNull on either side keeps the default text instead of failing the Int32
                // casts.
                if (row[column] == DBNull.Value || previousRow[column] == DBNull.Value)
                {
                    return false;
                }
                if ((Int32)row[column] == (Int32)previousRow[column])
                {
                    cellValue = String.Empty;
                    return true;
                }
            }
            else if (column.ColumnName == "Обозначение")
            {
                String blessTerm = GetBaseDenotation(row);
                String previousTerm = GetBaseDenotation(previousRow);
                if (blessTerm == previousTerm)
                {
                    String version = (String)row["0bf50eb0-42ab-410d-a9d5-b335d9c60e47"];
                    if (!String.IsNullOrEmpty(version))
                    {
                        cellValue = GetBlankDenotationString(blessTerm) + version;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Estimates the base's printed width in spaces. Letters, digits and '-' count 1.4 each,
        /// rounded up. Other punctuation counts 0.5 each, rounded down, and whitespace counts 1.
        /// Example: "AB.100" has 5 letters or digits and one '.', giving ceil(7.0) + floor(0.5) = 7
        /// spaces.
        /// </summary>
        private static String GetBlankDenotationString(String denotation)
        {
            Int32 littDigitCount = 0;
            Int32 punctLength = 0;
            Int32 spaceLength = 0;
            foreach (char c in denotation)
            {
                if (Char.IsLetterOrDigit(c) || c == '-')
                {
                    littDigitCount++;
                }
                else if (Char.IsPunctuation(c))
                {
                    punctLength++;
                }
                else if (Char.IsWhiteSpace(c))
                {
                    spaceLength++;
                }
            }

            Int32 length = (Int32)Math.Ceiling(littDigitCount * 1.4) + (Int32)Math.Floor(punctLength * .5) + spaceLength;
            return new String(' ', length);
        }

        private static String GetBaseDenotation(DataRow row)
        {
            String version = (String)row["0bf50eb0-42ab-410d-a9d5-b335d9c60e47"];
            String fullDesignation = (String)row["Обозначение"];
            // The base is the text before the version suffix. Example: "AB.100-01" with version
            // "-01" gives "AB.100". An empty version is found at index 0, and a missing one gives
            // -1, so in both cases the full designation is returned.
            int index = fullDesignation.IndexOf(version);
            if (index > 0)
            {
                return fullDesignation.Substring(0, index);
            }
            return fullDesignation;
        }
    }
}
