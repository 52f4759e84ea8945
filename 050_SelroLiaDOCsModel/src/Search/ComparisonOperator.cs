/*
 * Provides one shared instance per built-in ComparisonOperatorType for search conditions, looked
 * up by enum value through GetOperator or listed through GetAllOperators. Each operator reports
 * its Type, evaluates two operands in Compare, and turns a Term into a server-side TermGroupItem
 * through GetServerItem, which stamps ServerOperationType onto the term built by the Term.
 * Equality and hashing key on Type, except for Custom operators, where the runtime class also
 * counts. CustomComparisonOperator is the base for operators defined elsewhere; they always report
 * Custom and throw NotSupportedException when asked for a server representation.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Internal.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Search
{
    /// <summary>
    /// The constructor is internal, so code outside this assembly can only subclass through
    /// CustomComparisonOperator, which fixes Type to Custom.
    /// </summary>
    public abstract class ComparisonOperator
    {
        #region Стандартные операторы

        /// <summary>
        /// Shared singletons; because Equals compares Type, a separately created instance of the
        /// same operator class still equals the matching field here.
        /// </summary>
        public static readonly ComparisonOperator Equal = new EqualOperator();
        public static readonly ComparisonOperator NotEqual = new NotEqualOperator();
        public static readonly ComparisonOperator IsOneOf = new IsOneOfOperator();
        public static readonly ComparisonOperator IsNotOneOf = new IsNotOneOfOperator();
        public static readonly ComparisonOperator GreaterThan = new GreaterThanOperator();
        public static readonly ComparisonOperator LessThan = new LessThanOperator();
        public static readonly ComparisonOperator GreaterThanOrEqual = new GreaterThanOrEqualOperator();
        public static readonly ComparisonOperator LessThanOrEqual = new LessThanOrEqualOperator();
        public static readonly ComparisonOperator IsYesterday = new IsYesterdayOperator();
        public static readonly ComparisonOperator IsTomorrow = new IsTomorrowOperator();
        public static readonly ComparisonOperator IsToday = new IsTodayOperator();
        public static readonly ComparisonOperator IsDuringPreviousSevenDays = new IsDuringPreviousSevenDaysOperator();
        public static readonly ComparisonOperator IsDuringNextSevenDays = new IsDuringNextSevenDaysOperator();
        public static readonly ComparisonOperator IsPreviousWeek = new IsPreviousWeekOperator();
        public static readonly ComparisonOperator IsNextWeek = new IsNextWeekOperator();
        public static readonly ComparisonOperator IsCurrentWeek = new IsCurrentWeekOperator();
        public static readonly ComparisonOperator IsPreviousMonth = new IsPreviousMonthOperator();
        public static readonly ComparisonOperator IsNextMonth = new IsNextMonthOperator();
        public static readonly ComparisonOperator IsCurrentMonth = new IsCurrentMonthOperator();
        public static readonly ComparisonOperator IsPreviousYear = new IsPreviousYearOperator();
        public static readonly ComparisonOperator IsNextYear = new IsNextYearOperator();
        public static readonly ComparisonOperator IsCurrentYear = new IsCurrentYearOperator();
        public static readonly ComparisonOperator IsEarlierThanToday = new IsEarlierThanTodayOperator();
        public static readonly ComparisonOperator IsLaterThanToday = new IsLaterThanTodayOperator();
        public static readonly ComparisonOperator IsDuringPreviousHour = new IsDuringPreviousHourOperator();
        public static readonly ComparisonOperator IsDuringNextHour = new IsDuringNextHourOperator();
        public static readonly ComparisonOperator IsNull = new IsNullOperator();
        public static readonly ComparisonOperator IsNotNull = new IsNotNullOperator();
        public static readonly ComparisonOperator ContainsSubstring = new ContainsSubstringOperator();
        public static readonly ComparisonOperator NotContainSubstring = new NotContainSubstringOperator();
        public static readonly ComparisonOperator StartsWithSubstring = new StartsWithSubsrtingOperator();
        public static readonly ComparisonOperator EndsWithSubstring = new EndsWithSubstringOperator();
        public static readonly ComparisonOperator IsEmptyString = new IsEmptyStringOperator();
        public static readonly ComparisonOperator IsNotEmptyString = new IsNotEmptyStringOperator();
        public static readonly ComparisonOperator MatchMask = new MatchMaskOperator();
        public static readonly ComparisonOperator NotMatchMask = new NotMatchMaskOperator();
        public static readonly ComparisonOperator IsInheritFrom = new IsInheritFromOperator();
        public static readonly ComparisonOperator IsNotInheritFrom = new IsNotInheritFromOperator();
        public static readonly ComparisonOperator IsCurrentUser = new IsCurrentUserOperator();
        public static readonly ComparisonOperator IsNotCurrentUser = new IsNotCurrentUserOperator();
        public static readonly ComparisonOperator IsIncludedInGroup = new IsIncludedInGroupOperator();
        public static readonly ComparisonOperator IsNotIncludedInGroup = new IsNotIncludedInGroupOperator();
        public static readonly ComparisonOperator IsLockedByCurrentUser = new IsLockedByCurrentUserOperator();
        public static readonly ComparisonOperator IsLockedByUser = new IsLockedByUserOperator();
        public static readonly ComparisonOperator IsLocked = new IsLockedOperator();
        public static readonly ComparisonOperator FullTextSearchMatch = new FullTextSearchMatchOperator();
        public static readonly ComparisonOperator FullTextSearchByWord = new FullTextSearchByWordOperator();
        public static readonly ComparisonOperator FullTextSearchByExactPhrase = new FullTextSearchByExactPhraseOperator();
        public static readonly ComparisonOperator FullTextSearchByPhrase = new FullTextSearchByPhraseOperator();
        public static readonly ComparisonOperator IntervalTaskRun = new IntervalTaskRunOperator();

        #endregion

        /// <summary>
        /// Six substring and mask operators grouped together; IsEmptyString and IsNotEmptyString
        /// are string operators too but are not part of this set.
        /// </summary>
        public static readonly IReadOnlyCollection<ComparisonOperator> StringlikeOperators = new[]
        {
            ContainsSubstring,
            NotContainSubstring,
            StartsWithSubstring,
            EndsWithSubstring,
            MatchMask,
            NotMatchMask,
        };

        /// <summary>
        /// Maps an enum value to its shared singleton with no allocation; any value without a case,
        /// including Custom, yields null, so callers must check for null.
        /// </summary>
        public static ComparisonOperator GetOperator(ComparisonOperatorType type)
        {
            switch (type)
            {
                case ComparisonOperatorType.Equal:
                    return Equal;
                case ComparisonOperatorType.NotEqual:
                    return NotEqual;
                case ComparisonOperatorType.IsOneOf:
                    return IsOneOf;
                case ComparisonOperatorType.IsNotOneOf:
                    return IsNotOneOf;
                case ComparisonOperatorType.GreaterThan:
                    return GreaterThan;
                case ComparisonOperatorType.LessThan:
                    return LessThan;
                case ComparisonOperatorType.GreaterThanOrEqual:
                    return GreaterThanOrEqual;
                case ComparisonOperatorType.LessThanOrEqual:
                    return LessThanOrEqual;
                case ComparisonOperatorType.IsYesterday:
                    return IsYesterday;
                case ComparisonOperatorType.IsTomorrow:
                    return IsTomorrow;
                case ComparisonOperatorType.IsToday:
                    return IsToday;
                case ComparisonOperatorType.IsDuringPreviousSevenDays:
                    return IsDuringPreviousSevenDays;
                case ComparisonOperatorType.IsDuringNextSevenDays:
                    return IsDuringNextSevenDays;
                case ComparisonOperatorType.IsPreviousWeek:
                    return IsPreviousWeek;
                case ComparisonOperatorType.IsNextWeek:
                    return IsNextWeek;
                case ComparisonOperatorType.IsCurrentWeek:
                    return IsCurrentWeek;
                case ComparisonOperatorType.IsPreviousMonth:
                    return IsPreviousMonth;
                case ComparisonOperatorType.IsNextMonth:
                    return IsNextMonth;
                case ComparisonOperatorType.IsCurrentMonth:
                    return IsCurrentMonth;
                case ComparisonOperatorType.IsPreviousYear:
                    return IsPreviousYear;
                case ComparisonOperatorType.IsNextYear:
                    return IsNextYear;
                case ComparisonOperatorType.IsCurrentYear:
                    return IsCurrentYear;
                case ComparisonOperatorType.IsEarlierThanToday:
                    return IsEarlierThanToday;
                case ComparisonOperatorType.IsLaterThanToday:
                    return IsLaterThanToday;
                case ComparisonOperatorType.IsDuringPreviousHour:
                    return IsDuringPreviousHour;
                case ComparisonOperatorType.IsDuringNextHour:
                    return IsDuringNextHour;
                case ComparisonOperatorType.IsNull:
                    return IsNull;
                case ComparisonOperatorType.IsNotNull:
                    return IsNotNull;
                case ComparisonOperatorType.ContainsSubstring:
                    return ContainsSubstring;
                case ComparisonOperatorType.NotContainSubstring:
                    return NotContainSubstring;
                case ComparisonOperatorType.StartsWithSubstring:
                    return StartsWithSubstring;
                case ComparisonOperatorType.EndsWithSubstring:
                    return EndsWithSubstring;
                case ComparisonOperatorType.IsEmptyString:
                    return IsEmptyString;
                case ComparisonOperatorType.IsNotEmptyString:
                    return IsNotEmptyString;
                case ComparisonOperatorType.MatchMask:
                    return MatchMask;
                case ComparisonOperatorType.NotMatchMask:
                    return NotMatchMask;
                case ComparisonOperatorType.IsInheritFrom:
                    return IsInheritFrom;
                case ComparisonOperatorType.IsNotInheritFrom:
                    return IsNotInheritFrom;
                case ComparisonOperatorType.IsCurrentUser:
                    return IsCurrentUser;
                case ComparisonOperatorType.IsNotCurrentUser:
                    return IsNotCurrentUser;
                case ComparisonOperatorType.IsIncludedInGroup:
                    return IsIncludedInGroup;
                case ComparisonOperatorType.IsNotIncludedInGroup:
                    return IsNotIncludedInGroup;
                case ComparisonOperatorType.IsLockedByCurrentUser:
                    return IsLockedByCurrentUser;
                case ComparisonOperatorType.IsLockedByUser:
                    return IsLockedByUser;
                case ComparisonOperatorType.IsLocked:
                    return IsLocked;
                case ComparisonOperatorType.FullTextSearchMatch:
                    return FullTextSearchMatch;
                case ComparisonOperatorType.FullTextSearchByWord:
                    return FullTextSearchByWord;
                case ComparisonOperatorType.FullTextSearchByPhrase:
                    return FullTextSearchByPhrase;
                case ComparisonOperatorType.FullTextSearchByExactPhrase:
                    return FullTextSearchByExactPhrase;
                case ComparisonOperatorType.IntervalTaskRun:
                    return IntervalTaskRun;
                default:
                    return null;
            }
        }

        public static List<ComparisonOperator> GetAllOperators()
        {
            // AllValues covers every enum member, so the list capacity may exceed the final count
            // when some members map to null.
            var operatorTypes = AdvancedEnumsExtensions.EnumHelper<ComparisonOperatorType>.AllValues;
            var result = new List<ComparisonOperator>(operatorTypes.Length);

            foreach (var operatorType in operatorTypes)
            {
                var comparisonOperator = GetOperator(operatorType);
                // Values without a case in GetOperator, such as Custom, are dropped here, so a new
                // enum member missing from that switch silently disappears from this list instead
                // of failing.
                if (comparisonOperator != null)
                    result.Add(comparisonOperator);
            }

            return result;
        }

        /// <summary>
        /// The identity of the operator: GetHashCode and Equals rely on it, and GetOperator is
        /// expected to return the instance whose Type matches its argument.
        /// </summary>
        public abstract ComparisonOperatorType Type { get; }

        /// <summary>
        /// Evaluates the condition locally on two already resolved values.
        /// </summary>
        public abstract bool Compare(object firstOperand, object secondOperand);

        internal ComparisonOperator()
        {
        }

        #region Проверка наличия второго операнда и списка значений

        /// <summary>
        /// Указывает, требуется ли указывать второй операнд для данного оператора сравнения
        /// </summary>
        public virtual bool SupportsSecondOperand => true;

        /// <summary>
        /// Указывает, требуется ли для второго операнда список значений
        /// </summary>
        public virtual bool RequireValueList => false;

        #endregion

        /// <summary>
        /// Every custom operator reports the same Custom value, so hashing on it alone would put
        /// them all in one bucket; the runtime type is used instead, in line with Equals, which
        /// also checks the type.
        /// </summary>
        public override int GetHashCode()
        {
            if (Type == ComparisonOperatorType.Custom)
                return GetType().GetHashCode();
            return Type.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var comparisonOperator = obj as ComparisonOperator;
            // True when both report the same Type and obj's runtime type is this instance's type
            // or one of its bases; for two EqualOperator instances this gives true, for two
            // unrelated custom classes it gives false even though both are Custom.
            if (comparisonOperator is not null)
                return comparisonOperator.Type == Type && obj.GetType().IsAssignableFrom(GetType());
            // Reached for null or a non-operator object; object equality is by reference there, so
            // the result is false.
            return base.Equals(obj);
        }

        public static bool operator ==(ComparisonOperator x, ComparisonOperator y)
        {
            // The static object.Equals returns true for two nulls, false when only one side is
            // null, and otherwise calls x.Equals(y), so neither operator ever invokes a method on
            // a null reference or recurses into ==.
            return Equals(x, y);
        }

        public static bool operator !=(ComparisonOperator x, ComparisonOperator y)
        {
            return !(x == y);
        }

        #region Конвертация в серверное представление

        /// <summary>
        /// The server operation code that GetServerItem writes into the search term; each built-in
        /// operator supplies its own.
        /// </summary>
        internal abstract OperationType ServerOperationType { get; }

        /// <summary>
        /// Builds the server term: resolves the search value from the Term using the macro context,
        /// lets the Term create the search term object, and sets only the operation and the second
        /// operand here.
        /// </summary>
        internal virtual Data.Search.TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
        {
            // The default conversion always fills a second operand, so operators that report no
            // second operand must override this method or fail here.
            if (SupportsSecondOperand == false)
                throw new NotImplementedException();

            // GetValueForSearch evaluates the value with formulaContext; unless the Term sets
            // SkipUsingServerTermValue, that result is then passed through GetServerTermValue
            // before use.
            var sourceValue = source.SkipUsingServerTermValue ? source.GetValueForSearch(formulaContext) : source.GetServerTermValue(source.GetValueForSearch(formulaContext));

            // Anything other than Operation and Second that the search term needs is left to
            // whatever CreateSearchTerm sets up.
            var searchTerm = source.CreateSearchTerm();
            searchTerm.Operation = ServerOperationType;

            // An Operand is used as is, a ReferencePath becomes a search field so the comparison
            // is against another field, and any other value, null included, is wrapped by
            // ValueOperand.Create as a literal.
            if (sourceValue is Operand operand)
                searchTerm.Second = operand;
            else if (sourceValue is ReferencePath referencePath)
                searchTerm.Second = (Operand)referencePath.CreateSearchField();
            else
                searchTerm.Second = (Operand)ValueOperand.Create(sourceValue);

            return searchTerm;
        }

        #endregion
    }

    /// <summary>
    /// Base for operators with Type fixed to Custom; the protected constructor allows subclassing
    /// from other assemblies, but such operators cannot be converted to a server term.
    /// </summary>
    public abstract class CustomComparisonOperator : ComparisonOperator
    {
        protected CustomComparisonOperator() { }

        public override ComparisonOperatorType Type => ComparisonOperatorType.Custom;

        #region Конвертация в серверное представление

        /// <summary>
        /// Overridden so the base conversion, which would read ServerOperationType, is never
        /// reached; a Term using a custom operator fails here with NotSupportedException.
        /// </summary>
        internal override Data.Search.TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reading this throws as well, so no code path can obtain a server operation code for a
        /// custom operator.
        /// </summary>
        internal override OperationType ServerOperationType => throw new NotSupportedException();

        #endregion

        /// <summary>
        /// Delegates to the base, which hashes on the runtime type because Type is always Custom
        /// here.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Delegates to the base: same Type, which is Custom for every subclass, plus the runtime
        /// type check decide equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
    }
}
