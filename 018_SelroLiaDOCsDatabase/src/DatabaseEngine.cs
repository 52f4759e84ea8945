/*
 * Encodes database server families and versions as bits of a 64-bit flag set: SQL Server in the
 * low 32 bits, Oracle in bits 32–43, PostgreSql in bits 44–55 and Firebird in bit 56. Family masks
 * set a whole range, and "Plus" masks set a version's bit and every higher bit of its family. A
 * bitwise AND of a version with a mask is nonzero when the version matches.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Database
{
    [Flags]
    public enum DatabaseEngine : long
    {
        /// <summary>
        /// Joins the three family ranges; the Firebird bit 56 lies outside them, so Firebird AND
        /// this mask gives 0.
        /// </summary>
        AllSupported = MSSQL | PostgreSql | Oracle,

        /// <summary>
        /// All 32 low bits, including bits no version uses yet, such as bit 3 and bits 9–31.
        /// </summary>
        MSSQL = 0b1111_1111_1111_1111_1111_1111_1111_1111,

        /// <summary>
        /// Clears just bits 0 and 1, so MSSQL2008R2 and every later version match; for example,
        /// MSSQL2008 (bit 1) AND this mask gives 0.
        /// </summary>
        MSSQL2008R2_Plus = 0b1111_1111_1111_1111_1111_1111_1111_1100,

        MSSQL2005 = 0b0000_0000_0000_0000_0000_0000_0000_0001,

        MSSQL2008 = 0b0000_0000_0000_0000_0000_0000_0000_0010,

        MSSQL2008R2 = 0b0000_0000_0000_0000_0000_0000_0000_0100,

        /// <summary>
        /// Bit 4; bit 3 stays unassigned between MSSQL2008R2 and this value.
        /// </summary>
        MSSQL2012 = 0b0000_0000_0000_0000_0000_0000_0001_0000,

        MSSQL2014 = 0b0000_0000_0000_0000_0000_0000_0010_0000,

        MSSQL2016 = 0b0000_0000_0000_0000_0000_0000_0100_0000,

        MSSQL2017 = 0b0000_0000_0000_0000_0000_0000_1000_0000,

        MSSQL2019 = 0b0000_0000_0000_0000_0000_0001_0000_0000,

        /// <summary>
        /// Bits 32–43; Oracle8i through Oracle21c take bits 32–41, leaving 42 and 43 free.
        /// </summary>
        Oracle = 0b0000_0000_0000_0000_0000_1111_1111_1111__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle11g_Plus = 0b0000_0000_0000_0000_0000_1111_1111_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        /// <summary>
        /// Bits 38–43: Oracle19c (bit 40) AND this mask is nonzero, while Oracle11gR2 (bit 37)
        /// gives 0.
        /// </summary>
        Oracle12с_Plus = 0b0000_0000_0000_0000_0000_1111_1100_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle8i = 0b0000_0000_0000_0000_0000_0000_0000_0001__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle9i = 0b0000_0000_0000_0000_0000_0000_0000_0010__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle10g = 0b0000_0000_0000_0000_0000_0000_0000_0100__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle10gR2 = 0b0000_0000_0000_0000_0000_0000_0000_1000__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle11g = 0b0000_0000_0000_0000_0000_0000_0001_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle11gR2 = 0b0000_0000_0000_0000_0000_0000_0010_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle12c = 0b0000_0000_0000_0000_0000_0000_0100_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle18c = 0b0000_0000_0000_0000_0000_0000_1000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle19c = 0b0000_0000_0000_0000_0000_0001_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        Oracle21c = 0b0000_0000_0000_0000_0000_0010_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        /// <summary>
        /// Bits 44–55; PostgreSql9_5 is bit 44, and each later version takes the next bit, up to
        /// PostgreSql16 at bit 52.
        /// </summary>
        PostgreSql = 0b0000_0000_1111_1111_1111_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql9_5 = 0b0000_0000_0000_0000_0001_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql9_6 = 0b0000_0000_0000_0000_0010_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql10 = 0b0000_0000_0000_0000_0100_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql11 = 0b0000_0000_0000_0000_1000_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql12 = 0b0000_0000_0000_0001_0000_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql13 = 0b0000_0000_0000_0010_0000_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql14 = 0b0000_0000_0000_0100_0000_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql15 = 0b0000_0000_0000_1000_0000_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        PostgreSql16 = 0b0000_0000_0001_0000_0000_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,

        /// <summary>
        /// Firebird has the bit above the PostgreSql range; the function and procedure names of
        /// 021 carry Firebird aliases for it.
        /// </summary>
        Firebird = 0b0000_0001_0000_0000_0000_0000_0000_0000__0000_0000_0000_0000_0000_0000_0000_0000,
    }
}
