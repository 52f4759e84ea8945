namespace SelroLia.Reporting.Bom
{
    /// <summary>
    /// Способ задания начала сравниваемой части строки.
    /// </summary>
    public enum CompareFromKind
    {
        /// <summary>
        /// The "From" kinds count from the start or from the end of the string, either by character
        /// position or by a marker substring.
        /// </summary>
        FromCharNumber = 0,
        FromString = 1,
        FromEndCharNumber = 2,
        FromEndString = 3,
    }

    /// <summary>
    /// Способ задания конца сравниваемой части строки.
    /// </summary>
    public enum CompareToKind
    {
        /// <summary>
        /// The compared part ends after a number of characters, at a marker string, or at the end
        /// of the string.
        /// </summary>
        ToNumberOfChars = 0,
        ToString = 1,
        ToEndOfString = 2,
    }

    /// <summary>
    /// Тип сравнения.
    /// </summary>
    public enum CompareType
    {
        Literal = 0,
        Numeric = 1,
        Mixed = 2,
    }
}
