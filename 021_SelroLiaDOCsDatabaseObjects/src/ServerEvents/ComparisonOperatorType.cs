namespace SelroLia.DOCs.DatabaseObjects.ServerEvents
{
    /// <summary>
    /// Numbering has gaps (IsNull = 26, MatchMask = 34, Before = 100, Changed = 1000); the implicit
    /// members count up from each fixed value, so inserting a member shifts those after it.
    /// </summary>
    public enum ComparisonOperatorType
    {
        Equal, //равно
        NotEqual, //не равно
        IsOneOf, //входит в значения
        IsNotOneOf, //не входит в значения
        GreaterThan, //больше
        LessThan, //меньше
        GreaterThanOrEqual, //больше или равно
        LessThanOrEqual, //меньше или равно

        /// <summary>
        /// IsNull = 26, so IsNotEmptyString ends at 33, just below MatchMask = 34.
        /// </summary>
        IsNull = 26, //является пустым
        IsNotNull, //не является пустым
        ContainsSubstring, // содержит подстроку
        NotContainSubstring, //не содержит подстроку
        StartsWithSubstring, //начинается с подстроки
        EndsWithSubstring, //заканчивается подстрокой
        IsEmptyString, //является пустой строкой
        IsNotEmptyString, //не является пустой строкой

        MatchMask = 34, //соответствует маске
        NotMatchMask, //не соответствует маске

        Before = 100,  //до
        After, //после

        Changed = 1000 // изменилось
    }
}
