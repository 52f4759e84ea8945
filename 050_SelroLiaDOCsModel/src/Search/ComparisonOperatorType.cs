/*
 * Comparison operators for search terms as an int enum with implicit values counted from 0, so
 * adding a member anywhere but the end shifts the number of every member after it.
 */
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Localization;
using SelroLia.DOCs.Common.Serializers;
using SelroLia.DOCs.Common.Serializers.Xml;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search
{
    public enum ComparisonOperatorType : int
    {
        /// <summary>
        /// Equal is 0; the general comparisons run to LessThanOrEqual at 7.
        /// </summary>
        Equal,
        NotEqual,
        IsOneOf,
        IsNotOneOf,
        GreaterThan,
        LessThan,
        GreaterThanOrEqual,
        LessThanOrEqual,

        #region date operators

        /// <summary>
        /// Date operators run from IsYesterday at 8 to IsDuringNextHour at 25.
        /// </summary>
        IsYesterday,
        IsTomorrow,
        IsToday,
        IsDuringPreviousSevenDays,
        IsDuringNextSevenDays,
        IsPreviousWeek,
        IsNextWeek,
        IsCurrentWeek,
        IsPreviousMonth,
        IsNextMonth,
        IsCurrentMonth,
        IsPreviousYear,
        IsNextYear,
        IsCurrentYear,
        IsEarlierThanToday,
        IsLaterThanToday,
        IsDuringPreviousHour,
        IsDuringNextHour,

        #endregion

        /// <summary>
        /// IsNull is 26; the null and string checks run to IsNotEmptyString at 33.
        /// </summary>
        IsNull,
        IsNotNull,
        ContainsSubstring,
        NotContainSubstring,
        StartsWithSubstring,
        EndsWithSubstring,
        IsEmptyString,
        IsNotEmptyString,

        /// <summary>
        /// Условие применимо только для селекторов
        /// </summary>
        MatchMask,

        /// <summary>
        /// Условие применимо только для селекторов
        /// </summary>
        NotMatchMask,

        /// <summary>
        /// After MatchMask (34) and NotMatchMask (35), IsInheritFrom is 36.
        /// </summary>
        IsInheritFrom,
        IsNotInheritFrom,

        IsCurrentUser,
        IsNotCurrentUser,

        IsIncludedInGroup,
        IsNotIncludedInGroup,

        /// <summary>
        /// Lock checks take values 42 to 44, and Custom follows at 45.
        /// </summary>
        IsLockedByCurrentUser,
        IsLockedByUser,
        IsLocked,

        /// <summary>
        /// Custom and full-text operators come last, then IntervalTaskRun, AllChildren (all
        /// descendants of an object) and the checked-in state of an object.
        /// </summary>
        Custom, 
        /// <summary>
        /// Full-text operators take values 46 to 49.
        /// </summary>
        FullTextSearchMatch, 
        FullTextSearchByWord, 
        FullTextSearchByExactPhrase,
        FullTextSearchByPhrase,
        IntervalTaskRun,
        AllChildren,
        HasCheckedIn,
        /// <summary>
        /// HasNotCheckedIn is the last member, at 53.
        /// </summary>
        HasNotCheckedIn
    }
}
