namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
    /// <summary>
    /// Event that resets a counter. DayMonthEveryYear uses the provider's RestartDay and
    /// RestartMonth.
    /// </summary>
    public enum CounterRestartConditions
    {
        /// <summary>
        /// Каждый месяц
        /// </summary>
        EveryMonth,

        /// <summary>
        /// Каждый год
        /// </summary>
        EveryYear,

        /// <summary>
        /// Каждый год в заданную дату
        /// </summary>
        DayMonthEveryYear,

        /// <summary>
        /// При достижении максимального значения
        /// </summary>
        MaxValueReached
    }
}
