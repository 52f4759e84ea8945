namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
    /// <summary>
    /// вспомогательный элемент содержащий данные о счетчике перед инкрементом и хелпер для макросов пользовательской логики инкремента
    /// </summary>
    internal interface ICounterTokenParametersValuesProvider
    {
        /// <summary>
        /// счетчик может не инкрементится а браться из макроса
        /// </summary>
        public bool IsNullable{get;}

        /// <summary>
        /// начальное значение для автонумератора
        /// </summary>
        public int StartValue { get; }

        /// <summary>
        /// шаг для авутонумератора
        /// </summary>
        public int Step { get; }

        /// <summary>
        /// максимальное значение счетчика
        /// </summary>
        public int MaxCounterValue { get; }

        /// <summary>
        /// в какое число происходит перезапуск
        /// </summary>
        public int RestartDay { get; }

        /// <summary>
        /// месяц в который происходит перезапуск
        /// </summary>
        public int RestartMonth { get; }

        /// <summary>
        /// условие запуска установки значения в нуль
        /// </summary>
        public int NullableConditions { get; }

        /// <summary>
        /// строковый код макроса, который используется пользователем для установки логики значений счетчика
        /// </summary>
        public string SelectionRuleSourceCode { get; }
    }
}
