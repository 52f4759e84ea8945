/*
 * Answers questions about parameter type ids: whether a value of one type can go into another,
 * which family a type belongs to, which CLR type and data-reader getter it maps to, how a string
 * becomes a typed value, and what default text it has. A 42 by 42 compatibility table is built
 * once in the static constructor and is only read after that. All other methods are switch-based
 * lookups that share no state. The one exception is the cached empty-Guid string. Date and time
 * strings are read as offsets that are added to the current local time, not as absolute moments.
 * Two further maps give the parameter type and CLR type of each system field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Declared static and non-nested so that its ParameterTypeId and SystemFields methods can be
	/// used as extension methods; the language requires a non-generic, non-nested static class for
	/// that.
	/// </summary>
	public static class ParameterTypeInfo
	{
        #region Implementation

        /// <summary>
        /// Size of both dimensions of the compatibility table. Every ParameterTypeId value is used
        /// as an index into it, so each enum value must lie in 0..41. A larger value makes the
        /// static constructor throw, and the whole class then fails with
        /// TypeInitializationException.
        /// </summary>
        private const int ParameterTypesCount = 42;

        /// <summary>
        /// Row index is the source type and column index is the destination type, matching how
        /// GetTypesCompatibility reads it. A cell that no step of SetupTypesCompatibility assigns
        /// keeps whatever TypesCompatibility member has the value zero. For example, Int to VarChar
        /// is never written, because no rule block has Int as a source with VarChar as a
        /// destination.
        /// </summary>
        private static readonly TypesCompatibility[,] _tc =
            new TypesCompatibility[ParameterTypesCount, ParameterTypesCount];

        /// <summary>
        /// Computed once at type initialization, so GetDefaultValue returns the same string
        /// instance on every call instead of formatting a Guid each time.
        /// </summary>
        private static readonly string _emptyGuidString = Guid.Empty.ToString();

        /// <summary>
        /// The runtime runs this once, before the first access to any member of the class, and
        /// serializes type initialization across threads. So the table is complete before any
        /// caller can read it.
        /// </summary>
        static ParameterTypeInfo()
        {
            // Static field initializers run before the static constructor body, so _tc is already
            // allocated when the setup writes into it.
            SetupTypesCompatibility();
        }

        /// <summary>
        /// Настраивает таблицу совместимости типов параметров.
        /// </summary>
        private static void SetupTypesCompatibility()
        {
            // типы параметров, кроме системных (их имена начинаются с "_")
            HashSet<ParameterTypeId> parameterTypeIds = new HashSet<ParameterTypeId>();
            // порядковые значения, для которых нет несистемного типа
            HashSet<int> indexesOfParameterTypeIds = new HashSet<int> { };
            // Starts with every index 0..41. The loop below removes the ones backed by a
            // non-system type, so whatever is left has no usable type behind it.
            for (int i = 0; i < ParameterTypesCount; ++i)
                indexesOfParameterTypeIds.Add(i);

            // заполняем вспомогательные наборы,
            // а также заполняем диагональ значениями Compatible
            foreach (ParameterTypeId parameterTypeId in AdvancedEnumsExtensions.EnumHelper<ParameterTypeId>.AllValues)
            {
                // Negative enum values also fall outside the table and make the indexing below
                // throw, in the same way as values above 41.
                int castedParameterTypeId = (int) parameterTypeId;
                // A system type skips this block, so its index stays in the unbacked set, and its
                // whole row and column are made Incompatible by the next loop.
                if (!IsSystemParameterTypeId(parameterTypeId))
                {
                    parameterTypeIds.Add(parameterTypeId);
                    indexesOfParameterTypeIds.Remove(castedParameterTypeId);
                    // Every non-system type starts as Compatible with itself. Later steps may
                    // overwrite a diagonal cell, as the Decimal line does.
                    _tc[castedParameterTypeId, castedParameterTypeId] =
                        TypesCompatibility.Compatible;
                }
            }

            // значения без несистемного типа несовместимы со всеми
            foreach (int indexOfParameterType in indexesOfParameterTypeIds)
            {
                // Clears the full row and the full column of each unbacked index, so such a type
                // is neither a usable source nor a usable destination. The rule blocks below pick
                // their destinations from parameterTypeIds, so they never write into one of these
                // columns again.
                for (int i = 0; i < ParameterTypesCount; ++i)
                {
                    _tc[i, indexOfParameterType] = TypesCompatibility.Incompatible;
                    _tc[indexOfParameterType, i] = TypesCompatibility.Incompatible;
                }
            }

            // Overrides the Compatible that the diagonal loop set. This is the only diagonal cell
            // this method gives a value other than Compatible.
            _tc[(int) ParameterTypeId.Decimal, (int) ParameterTypeId.Decimal] = TypesCompatibility.PartiallyWithCast;

            // Each rule block below filters its destinations through parameterTypeIds, so a
            // destination that is a system type keeps its Incompatible column. The sources are
            // indexed directly and are not filtered. The blocks run in order and a later write
            // wins, so moving a block can change the final table.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.Float ||
                                                                                     item == ParameterTypeId.Real ||
                                                                                     item == ParameterTypeId.NText ||
                                                                                     item == ParameterTypeId.Text ||
                                                                                     item == ParameterTypeId.Rtf ||
                                                                                     item == ParameterTypeId.Html ||
                                                                                     item == ParameterTypeId.Password ||
                                                                                     item == ParameterTypeId.XML ||
                                                                                     item == ParameterTypeId.DataTable))
            {
                // Binary and VarBinary cannot go into floating, text-like, Password, XML or
                // DataTable destinations. The last lines of this method later flip VarBinary to
                // Float back to Compatible, while Binary to Float stays Incompatible.
                _tc[(int) ParameterTypeId.Binary, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.VarBinary, (int) parameterAsDest] = TypesCompatibility.Incompatible;
            }

            // Fixed and variable string types and XML can feed binary destinations only partially,
            // and Password cannot feed them at all.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.Binary ||
                                                                                     item == ParameterTypeId.VarBinary))
            {
                _tc[(int) ParameterTypeId.Char, (int) parameterAsDest] = TypesCompatibility.Partially;
                _tc[(int) ParameterTypeId.VarChar, (int) parameterAsDest] = TypesCompatibility.Partially;
                _tc[(int) ParameterTypeId.NChar, (int) parameterAsDest] = TypesCompatibility.Partially;
                _tc[(int) ParameterTypeId.NVarChar, (int) parameterAsDest] = TypesCompatibility.Partially;
                _tc[(int) ParameterTypeId.XML, (int) parameterAsDest] = TypesCompatibility.Partially;
                _tc[(int) ParameterTypeId.Password, (int) parameterAsDest] = TypesCompatibility.Incompatible;
            }

            // Only NChar, NVarChar and Password are barred from Image and Icon here. Char and
            // VarChar into Image or Icon are not written by any step, so those cells keep the zero
            // value.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.Image ||
                                                                                     item == ParameterTypeId.Icon))
            {
                _tc[(int) ParameterTypeId.NChar, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.NVarChar, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Password, (int) parameterAsDest] = TypesCompatibility.Incompatible;
            }

            // Date and time sources go only partially into binary, decimal, floating, integer and
            // money destinations.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.Binary ||
                                                                                     item == ParameterTypeId.VarBinary ||
                                                                                     item == ParameterTypeId.Decimal ||
                                                                                     item == ParameterTypeId.Float ||
                                                                                     item == ParameterTypeId.Real ||
                                                                                     item == ParameterTypeId.BigInt ||
                                                                                     item == ParameterTypeId.Int ||
                                                                                     item == ParameterTypeId.SmallInt ||
                                                                                     item == ParameterTypeId.TinyInt ||
                                                                                     item == ParameterTypeId.Money ||
                                                                                     item == ParameterTypeId.SmallMoney))
            {
                _tc[(int) ParameterTypeId.DateTime, (int) parameterAsDest] = TypesCompatibility.Partially;
                _tc[(int) ParameterTypeId.Date, (int) parameterAsDest] = TypesCompatibility.Partially;
                _tc[(int) ParameterTypeId.Time, (int) parameterAsDest] = TypesCompatibility.Partially;
            }

            // Date, time and every numeric source are barred from text-like, Password, XML, image,
            // Guid and DataTable destinations. The sources are listed one by one, so a new numeric
            // type needs its own line here.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.Icon ||
                                                                                     item == ParameterTypeId.NText ||
                                                                                     item == ParameterTypeId.Html ||
                                                                                     item == ParameterTypeId.Text ||
                                                                                     item == ParameterTypeId.Rtf ||
                                                                                     item == ParameterTypeId.Password ||
                                                                                     item == ParameterTypeId.XML ||
                                                                                     item == ParameterTypeId.Image ||
                                                                                     item == ParameterTypeId.UniqueIdentifier ||
                                                                                     item == ParameterTypeId.DataTable))
            {
                _tc[(int) ParameterTypeId.DateTime, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Date, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Time, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Decimal, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Float, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Real, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.BigInt, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Int, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.SmallInt, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.TinyInt, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Money, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.SmallMoney, (int) parameterAsDest] = TypesCompatibility.Incompatible;
            }

            // This mirrors the previous block in the other direction: Guid, image, XML, text-like
            // and Password sources are barred from date, time and numeric destinations.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.DateTime ||
                                                                                     item == ParameterTypeId.Date ||
                                                                                     item == ParameterTypeId.Time ||
                                                                                     item == ParameterTypeId.Decimal ||
                                                                                     item == ParameterTypeId.Float ||
                                                                                     item == ParameterTypeId.Real ||
                                                                                     item == ParameterTypeId.BigInt ||
                                                                                     item == ParameterTypeId.Int ||
                                                                                     item == ParameterTypeId.SmallInt ||
                                                                                     item == ParameterTypeId.Money ||
                                                                                     item == ParameterTypeId.SmallMoney ||
                                                                                     item == ParameterTypeId.DataTable))
            {
                _tc[(int) ParameterTypeId.UniqueIdentifier, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Image, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Icon, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.XML, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.NText, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Html, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Text, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Rtf, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Password, (int) parameterAsDest] = TypesCompatibility.Incompatible;
            }

            // UniqueIdentifier is barred from text-like, Password, XML, image and DataTable
            // destinations. String and binary destinations such as VarChar or Binary are not
            // written here or elsewhere for this source.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.NText ||
                                                                                     item == ParameterTypeId.Html ||
                                                                                     item == ParameterTypeId.Text ||
                                                                                     item == ParameterTypeId.Rtf ||
                                                                                     item == ParameterTypeId.Password ||
                                                                                     item == ParameterTypeId.XML ||
                                                                                     item == ParameterTypeId.Image ||
                                                                                     item == ParameterTypeId.Icon ||
                                                                                     item == ParameterTypeId.DataTable))
            {
                _tc[(int) ParameterTypeId.UniqueIdentifier, (int) parameterAsDest] = TypesCompatibility.Incompatible;
            }

            // Image and Icon are barred from string-like, Guid and DataTable destinations.
            // Together with the date and numeric block above, this leaves only binary destinations
            // and the diagonal as cells these two sources may still hold in another state.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.Char ||
                                                                                     item == ParameterTypeId.VarChar ||
                                                                                     item == ParameterTypeId.NVarChar ||
                                                                                     item == ParameterTypeId.XML ||
                                                                                     item == ParameterTypeId.UniqueIdentifier ||
                                                                                     item == ParameterTypeId.NText ||
                                                                                     item == ParameterTypeId.Html ||
                                                                                     item == ParameterTypeId.Text ||
                                                                                     item == ParameterTypeId.Rtf ||
                                                                                     item == ParameterTypeId.Password ||
                                                                                     item == ParameterTypeId.DataTable))
            {
                _tc[(int) ParameterTypeId.Image, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Icon, (int) parameterAsDest] = TypesCompatibility.Incompatible;
            }

            // XML, the text-like types and Password are barred from binary, Guid, image and
            // DataTable destinations.
            foreach (ParameterTypeId parameterAsDest in parameterTypeIds.Where(item => item == ParameterTypeId.Binary ||
                                                                                     item == ParameterTypeId.VarBinary ||
                                                                                     item == ParameterTypeId.UniqueIdentifier ||
                                                                                     item == ParameterTypeId.Image ||
                                                                                     item == ParameterTypeId.Icon ||
                                                                                     item == ParameterTypeId.DataTable))
            {
                _tc[(int) ParameterTypeId.XML, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.NText, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Html, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Text, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Rtf, (int) parameterAsDest] = TypesCompatibility.Incompatible;
                _tc[(int) ParameterTypeId.Password, (int) parameterAsDest] = TypesCompatibility.Incompatible;
            }

            // These cells are written directly after all the rule blocks, so they win over
            // anything written before them. VarBinary to Float ends as Compatible, although the
            // first binary block set it to Incompatible. Binary gets none of these exceptions.
            _tc[(int) ParameterTypeId.VarBinary, (int) ParameterTypeId.Date] = TypesCompatibility.Partially;
            _tc[(int) ParameterTypeId.VarBinary, (int) ParameterTypeId.Time] = TypesCompatibility.Partially;
            _tc[(int) ParameterTypeId.VarBinary, (int) ParameterTypeId.DateTime] = TypesCompatibility.Partially;
            _tc[(int) ParameterTypeId.VarBinary, (int) ParameterTypeId.Float] = TypesCompatibility.Compatible;
            _tc[(int) ParameterTypeId.VarBinary, (int) ParameterTypeId.SmallInt] = TypesCompatibility.Partially;
            _tc[(int) ParameterTypeId.VarBinary, (int) ParameterTypeId.Int] = TypesCompatibility.Partially;
        }

        #endregion // Implementation


        #region Interface

        /// <summary>
        /// Returns true only for the integer, floating, money and Percent ids and the three date
        /// and time ids. Decimal, Boolean, Guid and every string and binary id give false.
        /// </summary>
        public static bool NeedIntermediateType(ParameterTypeId typeID)
        {
            switch (typeID)
            {
                case ParameterTypeId.Int:
                case ParameterTypeId.SmallInt:
                case ParameterTypeId.TinyInt:
                case ParameterTypeId.Float:
                case ParameterTypeId.Real:
                case ParameterTypeId.BigInt:
                case ParameterTypeId.Money:
                case ParameterTypeId.SmallMoney:
                case ParameterTypeId.Percent:
                case ParameterTypeId.Date:
                case ParameterTypeId.Time:
                case ParameterTypeId.DateTime:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// No range check. An enum value outside 0..41 throws IndexOutOfRangeException. Values with
        /// no non-system type behind them give Incompatible.
        /// </summary>
        public static TypesCompatibility GetTypesCompatibility(ParameterTypeId sourceType, ParameterTypeId destType)
        {
            // The table is not symmetric by construction. Each rule writes only the
            // source-to-destination cell, so asking with the arguments swapped can give a
            // different answer, and the reverse direction must be set on its own.
            return _tc[(int) sourceType, (int) destType];
        }

        /// <summary>
        /// Возвращает признак того, что указанный идентификатор типа параметра относится к одному из системных типов.
        /// </summary>
        private static bool IsSystemParameterTypeId(ParameterTypeId parameterTypeId)
        {
            // Enum.GetName returns null for a value that has no name in the enum. The
            // null-conditional call then yields null, and the comparison with true turns that into
            // false, so an unnamed value counts as non-system.
            return Enum.GetName(typeof(ParameterTypeId), parameterTypeId)?.StartsWith("_") == true;
        }

        /// <summary>
        /// Проверяет, является ли тип типом строки.
        /// </summary>
        public static bool IsString(this ParameterTypeId type)
        {
            // XML, Char and NChar count as strings here, although CanBeConvertedToText and
            // CanBeNormalized exclude some of them. Each predicate keeps its own list.
            switch (type)
            {
                case ParameterTypeId.VarChar:
                case ParameterTypeId.Char:
                case ParameterTypeId.Text:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.Password:
                case ParameterTypeId.XML:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsUnicode(this ParameterTypeId type)
        {
            // Only the three N-prefixed types are Unicode. Html, Rtf, Password and XML return
            // false even though IsString treats them as strings.
            switch (type)
            {
                case ParameterTypeId.NChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.NVarChar:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsOrdinal(this ParameterTypeId type)
        {
            // Only the four integer types count as ordinal. Boolean, Decimal and the money types
            // return false.
            switch (type)
            {
                case ParameterTypeId.Int:
                case ParameterTypeId.TinyInt:
                case ParameterTypeId.BigInt:
                case ParameterTypeId.SmallInt:
                    return true;
                default:
                    return false;
            }
        }

        public static bool CanBeEncrypted(this ParameterTypeId type)
        {
            // The default is true, so any id not listed, including XML, the binary types and any
            // id added to the enum later, is treated as encryptable unless it is added to the
            // false list.
            switch (type)
            {
                case ParameterTypeId.Boolean:
                case ParameterTypeId.Text:
                case ParameterTypeId.Icon:
                case ParameterTypeId.NText:
                case ParameterTypeId.Image:
                case ParameterTypeId.Password:
                    return false;
                default:
                    return true;
            }
        }

        public static bool CanBeConvertedToText(this ParameterTypeId type)
        {
            // Char, NChar and XML are strings for IsString, but they are not in this list and so
            // return false.
            switch (type)
            {
                case ParameterTypeId.VarChar:
                case ParameterTypeId.Text:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.Password:
                    return true;
                default:
                    return false;
            }
        }

        public static bool CanBeNormalized(this ParameterTypeId type)
        {
            // A narrower set than CanBeConvertedToText: Html, Rtf and Password can be converted to
            // text but cannot be normalized.
            switch (type)
            {
                case ParameterTypeId.VarChar:
                case ParameterTypeId.Text:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NText:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsDateTime(this ParameterTypeId type)
        {
            switch (type)
            {
                case ParameterTypeId.Date:
                case ParameterTypeId.Time:
                case ParameterTypeId.DateTime:
                    return true;
                default:
                    return false;
            }            
        }

        public static bool IsBinary(this ParameterTypeId type)
        {
            // DataTable counts as binary here. GetReadMethod reads it as a byte array too, while
            // GetLanguageType maps it to System.Data.DataTable.
            switch (type)
            {
                case ParameterTypeId.Icon:
                case ParameterTypeId.VarBinary:
                case ParameterTypeId.Binary:
                case ParameterTypeId.Image:
                case ParameterTypeId.DataTable:
                    return true;
                default:
                    return false;
            }
        }

        public static bool SupportLengthConstraint(this ParameterTypeId type)
        {
            // Only types that carry a declared size accept a length constraint. Text, NText, Html,
            // Rtf and XML return false even though they are strings.
            switch (type)
            {
                case ParameterTypeId.VarChar:
                case ParameterTypeId.Char:
                case ParameterTypeId.VarBinary:
                case ParameterTypeId.Binary:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NChar:
                case ParameterTypeId.Password:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The delegate is chosen once per type, so a caller can pick it once per column and then
        /// call it for each row. Each lambda compiles only because DynamicData has an implicit
        /// conversion from the value it reads, such as int, DateTime, string or byte[]. XML and any
        /// other id not listed throw InvalidOperationException when the delegate is requested, not
        /// when it is called.
        /// </summary>
        public static Func<DbDataReader, int, DynamicData> GetReadMethod(this ParameterTypeId type)
        {
            switch (type)
            {
                case ParameterTypeId.Int:
                    return (DbDataReader reader, int ordinal) => reader.GetInt32(ordinal);

                case ParameterTypeId.Date:
                case ParameterTypeId.Time:
                case ParameterTypeId.DateTime:
                    return (DbDataReader reader, int ordinal) => reader.GetDateTime(ordinal);

                case ParameterTypeId.VarChar:
                case ParameterTypeId.Char:
                case ParameterTypeId.Text:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.Password:
                    return (DbDataReader reader, int ordinal) => reader.GetString(ordinal);

                case ParameterTypeId.TinyInt:
                    return (DbDataReader reader, int ordinal) => reader.GetByte(ordinal);

                case ParameterTypeId.Float:
                case ParameterTypeId.Percent:
                    return (DbDataReader reader, int ordinal) => reader.GetDouble(ordinal);

                case ParameterTypeId.Boolean:
                    // Boolean reads the raw value through GetValue instead of a typed getter and
                    // hands it to ValuesHelper.GetBooleanValue with false as the second argument.
                    return (DbDataReader reader, int ordinal) => ValuesHelper.GetBooleanValue(reader.GetValue(ordinal), false);

                case ParameterTypeId.Real:
                    return (DbDataReader reader, int ordinal) => reader.GetFloat(ordinal);

                case ParameterTypeId.Money:
                case ParameterTypeId.SmallMoney:
                case ParameterTypeId.Decimal:
                    return (DbDataReader reader, int ordinal) => reader.GetDecimal(ordinal);

                case ParameterTypeId.Icon:
                case ParameterTypeId.VarBinary:
                case ParameterTypeId.Binary:
                case ParameterTypeId.Image:
                case ParameterTypeId.DataTable:
                    // The as cast gives null instead of throwing when the column holds DBNull or
                    // anything other than a byte array. This differs from the typed getters used
                    // by the other cases.
                    return (DbDataReader reader, int ordinal) => reader.GetValue(ordinal) as byte[];

                case ParameterTypeId.UniqueIdentifier:
                    return (DbDataReader reader, int ordinal) => reader.GetGuid(ordinal);

                case ParameterTypeId.BigInt:
                    return (DbDataReader reader, int ordinal) => reader.GetInt64(ordinal);

                case ParameterTypeId.SmallInt:
                    return (DbDataReader reader, int ordinal) => reader.GetInt16(ordinal);

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Follows the same groups as GetReadMethod, except DataTable, which maps to
        /// System.Data.DataTable here. XML and any other unlisted id throw InvalidCastException.
        /// </summary>
        public static Type GetLanguageType(this ParameterTypeId type)
        {
            switch (type)
            {
                case ParameterTypeId.Int:
                    return typeof(Int32);

                case ParameterTypeId.Date:
                case ParameterTypeId.Time:
                case ParameterTypeId.DateTime:
                    return typeof(DateTime);

                case ParameterTypeId.VarChar:
                case ParameterTypeId.Char:
                case ParameterTypeId.Text:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.Password:
                    return typeof(string);

                case ParameterTypeId.TinyInt:
                    return typeof(Byte);

                case ParameterTypeId.Float:
                case ParameterTypeId.Percent:
                    return typeof(Double);

                case ParameterTypeId.Boolean:
                    return typeof(Boolean);

                case ParameterTypeId.Real:
                    return typeof(float);

                case ParameterTypeId.Money:
                case ParameterTypeId.SmallMoney:
                case ParameterTypeId.Decimal:
                    return typeof(decimal);

                case ParameterTypeId.Icon:
                case ParameterTypeId.VarBinary:
                case ParameterTypeId.Binary:
                case ParameterTypeId.Image:
                    return typeof(byte[]);

                case ParameterTypeId.UniqueIdentifier:
                    return typeof(Guid);

                case ParameterTypeId.BigInt:
                    return typeof(Int64);

                case ParameterTypeId.SmallInt:
                    return typeof(Int16);

                case ParameterTypeId.DataTable:
                    return typeof(DataTable);

                default:
                    throw new InvalidCastException();
            }
        }

        /// <summary>
        /// On every failure path, value stays null, because it is cleared first. Binary, image,
        /// DataTable and XML ids always return false. Each success boxes the parsed value, so
        /// callers must unbox it to the type GetLanguageType reports for the same id.
        /// </summary>
        public static bool TryParseString(this ParameterTypeId type, string str, out object value)
        {
            value = null;
            if (str == null)
                return false;

            switch (type)
            {
                case ParameterTypeId.Int:
                    // Int, TinyInt, Real, Decimal, BigInt and SmallInt parse with the current
                    // culture. Only Float and Percent use the invariant culture, so "1.5" always
                    // parses as a Float but may parse differently or fail as a Real under a
                    // culture whose decimal separator is a comma.
                    if (Int32.TryParse(str, out Int32 intValue))
                    {
                        value = intValue;
                        return true;
                    }
                    break;

                case ParameterTypeId.VarChar:
                case ParameterTypeId.Char:
                case ParameterTypeId.Text:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.Password:
                    value = str;
                    return true;

                case ParameterTypeId.TinyInt:
                    if (Byte.TryParse(str, out Byte byteValue))
                    {
                        value = byteValue;
                        return true;
                    }
                    break;

                case ParameterTypeId.Float:
                case ParameterTypeId.Percent:
                    // NumberStyles.Any together with the invariant culture accepts thousands
                    // separators, currency symbols, exponents and parentheses. For example, "1,5"
                    // parses as 15 because the comma is read as a group separator.
                    if (Double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out Double doubleValue))
                    {
                        value = doubleValue;
                        return true;
                    }
                    break;

                case ParameterTypeId.Boolean:
                    // The exact strings "0" and "1" are checked before Boolean.TryParse, which
                    // accepts only "true" or "false" in any case and with surrounding white space.
                    // So " 1" with a leading space falls through to Boolean.TryParse and fails.
                    if (str == "0")
                    {
                        value = false;
                        return true;
                    }
                    else if (str == "1")
                    {
                        value = true;
                        return true;
                    }
                    else if (Boolean.TryParse(str, out Boolean boolValue))
                    {
                        value = boolValue;
                        return true;
                    }
                    break;

                case ParameterTypeId.Real:
                    if (float.TryParse(str, out float floatValue))
                    {
                        value = floatValue;
                        return true;
                    }
                    break;

                case ParameterTypeId.Money:
                case ParameterTypeId.SmallMoney:
                case ParameterTypeId.Decimal:
                    if (decimal.TryParse(str, out decimal decimalValue))
                    {
                        value = decimalValue;
                        return true;
                    }
                    break;

                case ParameterTypeId.UniqueIdentifier:
                    if (Guid.TryParse(str, out Guid guidValue))
                    {
                        value = guidValue;
                        return true;
                    }
                    break;

                case ParameterTypeId.BigInt:
                    if (Int64.TryParse(str, out Int64 bigIntValue))
                    {
                        value = bigIntValue;
                        return true;
                    }
                    break;

                case ParameterTypeId.SmallInt:
                    if (Int16.TryParse(str, out Int16 int16Value))
                    {
                        value = int16Value;
                        return true;
                    }
                    break;

                case ParameterTypeId.Date:
                case ParameterTypeId.Time:
                case ParameterTypeId.DateTime:
                    // Date, Time and DateTime all produce a full local DateTime computed as an
                    // offset from now. They are never parsed as an absolute date.
                    if (TryParseDateTimeParameterOffset(str, out DateTime dateTimeOffset))
                    {
                        value = dateTimeOffset;
                        return true;
                    }
                    break;
                default:
                    return false;
            }

            return false;
        }

        /// <summary>
        /// Reads six signed integers, as years, months, days, hours, minutes and seconds, and adds
        /// them to the current local time. Anything except a digit or a minus sign can separate
        /// them. For example, "1.-2.0 0:0:30" gives plus one year, minus two months and plus thirty
        /// seconds.
        /// </summary>
        private static bool TryParseDateTimeParameterOffset(string s, out DateTime result)
        {
            result = default(DateTime);
            // The shortest input with six one-digit numbers and five one-character separators is
            // 11 characters long. The date default "0.0.0 0:0:0" from GetDefaultValue is exactly
            // that length and passes.
            if (s == null || s.Length < 11)
                return false;

            // A minus sign cannot act as a separator, because the separator class excludes it. A
            // hyphen before a number is taken as that number's sign, so "1-2" reads as 1 followed
            // by -2. The anchors and the trailing \D* allow leading and trailing non-digit text
            // but nothing after the sixth number except non-digits.
            string pattern = @"\A" +
                    String.Format(@"[^0-9\-]*(?<{0}>\-?\d+)", "years") +
                    String.Format(@"[^0-9\-]*(?<{0}>\-?\d+)", "months") +
                    String.Format(@"[^0-9\-]*(?<{0}>\-?\d+)", "days") +
                    String.Format(@"[^0-9\-]*(?<{0}>\-?\d+)", "hours") +
                    String.Format(@"[^0-9\-]*(?<{0}>\-?\d+)", "minutes") +
                    String.Format(@"[^0-9\-]*(?<{0}>\-?\d+)", "seconds") +
                    @"\D*\Z";

            Match m = Regex.Match(s, pattern);
            if (!m.Success)
                return false;

            // Each group matched only an optional minus sign followed by digits, so it holds a
            // value for Parse to read. The invariant culture keeps the minus sign fixed whatever
            // the current culture is.
            int years = Int32.Parse(m.Groups["years"].Value, CultureInfo.InvariantCulture);
            int months = Int32.Parse(m.Groups["months"].Value, CultureInfo.InvariantCulture);
            int days = Int32.Parse(m.Groups["days"].Value, CultureInfo.InvariantCulture);
            int hours = Int32.Parse(m.Groups["hours"].Value, CultureInfo.InvariantCulture);
            int minutes = Int32.Parse(m.Groups["minutes"].Value, CultureInfo.InvariantCulture);
            int seconds = Int32.Parse(m.Groups["seconds"].Value, CultureInfo.InvariantCulture);

            // The base is DateTime.Now, so the same string gives a different result on every call,
            // and an all-zero offset returns the current local moment.
            result = DateTime.Now;
            if (years != 0)
                result = result.AddYears(years);
            // The offsets are applied from the largest unit to the smallest. AddMonths clamps to
            // the end of a shorter month, so from the 31st of a month, plus one month then plus
            // one day can land on a different day than adding them in the other order.
            if (months != 0)
                result = result.AddMonths(months);
            if (days != 0)
                result = result.AddDays(days);
            if (hours != 0)
                result = result.AddHours(hours);
            if (minutes != 0)
                result = result.AddMinutes(minutes);
            if (seconds != 0)
                result = result.AddSeconds(seconds);

            return true;
        }

        /// <summary>
        /// Applies the same rules as TryParseString but returns the typed value as DynamicData.
        /// Null input, a failed parse and an unsupported id all return null, so the caller cannot
        /// tell them apart.
        /// </summary>
        public static DynamicData GetDynamicDataFromString(this ParameterTypeId type, string str)
        {
            if (str == null)
                return null;

            switch (type)
            {
                case ParameterTypeId.Int:
                    if (Int32.TryParse(str, out Int32 intValue))
                        return intValue;
                    break;
                case ParameterTypeId.VarChar:
                case ParameterTypeId.Char:
                case ParameterTypeId.Text:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.Password:
                    return str;
                case ParameterTypeId.TinyInt:
                    if (Byte.TryParse(str, out Byte byteValue))
                        return byteValue;
                    break;
                case ParameterTypeId.Float:
                case ParameterTypeId.Percent:
                    if (Double.TryParse(str, NumberStyles.Any, CultureInfo.InvariantCulture, out Double doubleValue))
                        return doubleValue;
                    break;
                case ParameterTypeId.Boolean:
                    // The "0" and "1" shortcuts give the same results as in TryParseString, so
                    // both methods agree on Boolean input.
                    if (str == "0")
                        return false;
                    else if (str == "1")
                        return true;
                    else if (Boolean.TryParse(str, out Boolean boolValue))
                        return boolValue;
                    break;
                case ParameterTypeId.Real:
                    if (float.TryParse(str, out float floatValue))
                        return floatValue;
                    break;
                case ParameterTypeId.Money:
                case ParameterTypeId.SmallMoney:
                case ParameterTypeId.Decimal:
                    if (decimal.TryParse(str, out decimal decimalValue))
                        return decimalValue;
                    break;
                case ParameterTypeId.UniqueIdentifier:
                    if (Guid.TryParse(str, out Guid guidValue))
                        return guidValue;
                    break;
                case ParameterTypeId.BigInt:
                    if (Int64.TryParse(str, out Int64 bigIntValue))
                        return bigIntValue;
                    break;
                case ParameterTypeId.SmallInt:
                    if (Int16.TryParse(str, out Int16 int16Value))
                        return int16Value;
                    break;
                case ParameterTypeId.Date:
                case ParameterTypeId.Time:
                case ParameterTypeId.DateTime:
                    if (TryParseDateTimeParameterOffset(str, out DateTime dateTimeOffset))
                        return dateTimeOffset;
                    break;
                default:
                    return null;
            }

            return null;
        }

        /// <summary>
        /// Each default is text, not a typed value. For every numeric, Boolean, Guid, date and
        /// string id listed here, passing the default back through TryParseString succeeds. The
        /// binary, image and DataTable defaults are empty strings that TryParseString rejects.
        /// </summary>
        public static string GetDefaultValue(this ParameterTypeId type)
        {
            switch (type)
            {
                case ParameterTypeId.VarChar:
                case ParameterTypeId.Char:
                case ParameterTypeId.Text:
                case ParameterTypeId.Icon:
                case ParameterTypeId.VarBinary:
                case ParameterTypeId.Binary:
                case ParameterTypeId.NVarChar:
                case ParameterTypeId.NChar:
                case ParameterTypeId.NText:
                case ParameterTypeId.Image:
                case ParameterTypeId.Html:
                case ParameterTypeId.Rtf:
                case ParameterTypeId.DataTable:
                case ParameterTypeId.Password:
                    return String.Empty;

                case ParameterTypeId.Date:
                case ParameterTypeId.Time:
                case ParameterTypeId.DateTime:
                    // This is read as six zero offsets by TryParseDateTimeParameterOffset, so the
                    // default resolves to the current local time whenever it is parsed.
                    return @"0.0.0 0:0:0";

                case ParameterTypeId.Int:
                case ParameterTypeId.Float:
                case ParameterTypeId.Boolean:
                case ParameterTypeId.TinyInt:
                case ParameterTypeId.Real:
                case ParameterTypeId.Money:
                case ParameterTypeId.SmallMoney:
                case ParameterTypeId.Percent:
                case ParameterTypeId.Decimal:
                case ParameterTypeId.BigInt:
                case ParameterTypeId.SmallInt:
                    return @"0";

                case ParameterTypeId.UniqueIdentifier:
                    return _emptyGuidString;

                default:
                    // XML and any other unlisted id throw, and the exception message carries the
                    // id's name.
                    throw new NotSupportedException(type.ToString());
            }
        }

        /// <summary>
        /// Maps each listed system field to a parameter type id. Any field not listed, such as
        /// OwnerID, throws NotSupportedException.
        /// </summary>
        public static ParameterTypeId GetParameterType(this SystemFields field)
        {
            switch (field)
            {
                case SystemFields.Identifier:
                case SystemFields.Key:
                case SystemFields.VersionNumber:
                case SystemFields.Count:
                case SystemFields.RootID:
                case SystemFields.IsFolder:
                case SystemFields.StorageID:
                case SystemFields.ObjectID:
                case SystemFields.Id:
                case SystemFields.FirstRevisionID:
                case SystemFields.LifeStageID:
                case SystemFields.Size:
                case SystemFields.IsLocked:
                case SystemFields.IsDeleted:
                case SystemFields.ParentID:
                case SystemFields.ChildModifiedCount:
                case SystemFields.ModifiedFilesCount:
                case SystemFields.ModifiedContentsFilesCount:
                case SystemFields.ManagedByPlan:
                case SystemFields.ManagedByAnyPlan:
                case SystemFields.ResultID:
                case SystemFields.RecordSize:
                case SystemFields.RevisionID:
                case SystemFields.EffectivityWithoutConfigurationID:
                case SystemFields.ConfigurationID:
                case SystemFields.RevisionModifiedBy:
                case SystemFields.ChildCount:
                case SystemFields.ImageID:
                case SystemFields.IterationNumber:
                case SystemFields.ClassID:
                case SystemFields.RevisionCreatorID:
                case SystemFields.WorkflowInitiatorID:
                case SystemFields.WorkflowStageID:
                case SystemFields.WorkflowStageIterationNumber:
                case SystemFields.WorkflowStageIterationCount:
                case SystemFields.WorkflowIterationNumber:
                case SystemFields.WorkflowIterationCount:
                    // Flag-like fields such as IsFolder, IsLocked and IsDeleted are typed as Int
                    // here, not Boolean.
                    return ParameterTypeId.Int;

                case SystemFields.Guid:
                case SystemFields.s_Guid:
                case SystemFields.ObjectGuid:
                case SystemFields.SecurityGroup:
                case SystemFields.WorkflowRoute:
                    return ParameterTypeId.UniqueIdentifier;

                case SystemFields.RevisionCreationTime:
                case SystemFields.ObjectCreationTime:
                case SystemFields.RevisionModifiedTime:
                    return ParameterTypeId.DateTime;

                case SystemFields.WorkflowTargetDate:
                case SystemFields.WorkflowFinishDateTime:
                    return ParameterTypeId.Date;

                case SystemFields.File:
                case SystemFields.RevisionModifiedByName:
                case SystemFields.RevisionCreatorName:
                case SystemFields.WorkflowInitiatorName:
                    return ParameterTypeId.NVarChar;
            }

            // Reached only when no case returned, because every case in the switch returns.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps a system field to its CLR type and reports through nullable whether it may hold no
        /// value. Its list differs from GetParameterType: Identifier is Int there but gives null
        /// here, while OwnerID gives Int32 here but throws there.
        /// </summary>
        public static Type GetFieldParameterType(this SystemFields field, out bool nullable)
        {
            // Cleared first, so every non-nullable case and the final null return leave nullable
            // false without setting it again.
            nullable = false;

            switch (field)
            {
                case SystemFields.VersionNumber:
                case SystemFields.Count:
                case SystemFields.RootID:
                case SystemFields.IsFolder:
                case SystemFields.StorageID:
                case SystemFields.ObjectID:
                case SystemFields.FirstRevisionID:
                case SystemFields.LifeStageID:
                case SystemFields.Size:
                case SystemFields.IsLocked:
                case SystemFields.IsDeleted:
                case SystemFields.ParentID:
                case SystemFields.ModifiedFilesCount:
                case SystemFields.ModifiedContentsFilesCount:
                case SystemFields.ManagedByPlan:
                case SystemFields.ManagedByAnyPlan:
                case SystemFields.ResultID:
                case SystemFields.OwnerID:
                case SystemFields.ObjectTypeID:
                case SystemFields.RecordSize:
                case SystemFields.RevisionID:
                case SystemFields.EffectivityWithoutConfigurationID:
                case SystemFields.ConfigurationID:
                case SystemFields.RevisionModifiedBy:
                case SystemFields.ChildCount:
                case SystemFields.ImageID:
                case SystemFields.IterationNumber:
                case SystemFields.ClassID:
                case SystemFields.RevisionCreatorID:
                case SystemFields.WorkflowInitiatorID:
                case SystemFields.WorkflowStageID:
                case SystemFields.WorkflowStageIterationNumber:
                case SystemFields.WorkflowStageIterationCount:
                case SystemFields.WorkflowIterationNumber:
                case SystemFields.WorkflowIterationCount:
                // The fields every object's record carries (the client's object read reads them).
                case SystemFields.Id:
                case SystemFields.Version:
                case SystemFields.s_ClientViewID:
                case SystemFields.AuthorId:
                case SystemFields.EditorId:
                case SystemFields.State:
                case SystemFields.OnBehalfOf:
                case SystemFields.CredentialId:
                case SystemFields.SourceVersion:
                case SystemFields.s_ServerId:
                // A list entry's master.
                case SystemFields.MasterId:
                // An ordered group's place of the object.
                case SystemFields.Order:
                    return typeof(Int32);

                case SystemFields.CreationDate:
                case SystemFields.EditDate:
                    return typeof(DateTime);

                case SystemFields.StateID:
                    // StateID is the only Int32 field flagged as nullable. All the other integer
                    // fields return with nullable still false.
                    nullable = true;
                    return typeof(Int32);

                case SystemFields.Guid:
                case SystemFields.SecurityGroup:
                case SystemFields.WorkflowRoute:
                    return typeof(Guid);

                case SystemFields.RevisionCreationTime:
                case SystemFields.ObjectCreationTime:
                case SystemFields.RevisionModifiedTime:
                    return typeof(DateTime);

                case SystemFields.WorkflowTargetDate:
                case SystemFields.WorkflowFinishDateTime:
                    // These two workflow dates are nullable, while the creation and modification
                    // times above are not.
                    nullable = true;
                    return typeof(DateTime);

                case SystemFields.File:
                case SystemFields.RevisionModifiedByName:
                case SystemFields.RevisionCreatorName:
                case SystemFields.WorkflowInitiatorName:
                    // Every string field is reported as nullable.
                    nullable = true;
                    return typeof(String);
            }

            // Unlisted fields return null instead of throwing, so callers must check for null
            // before using the type.
            return null;
        }

        #endregion // Interface
   }
}
