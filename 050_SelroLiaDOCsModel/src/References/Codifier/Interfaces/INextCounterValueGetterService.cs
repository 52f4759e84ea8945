using SelroLia.DOCs.Model.References.Codifier.NumberElements;

namespace SelroLia.DOCs.Model.References.Codifier.Interfaces
{
    /// <summary>
    /// поведение получения нового значения счетчика
    /// </summary>
    internal interface INextCounterValueGetterService
    {
        /// <summary>
        /// получить данные о новом значении счетчика
        /// </summary>
        /// <param name="registeredCounter">зарегистрированный счетчик</param>
        /// <param name="provider">вспомогательный элемент содержащий данные о счетчике перед инкрементом и хелпер для макросов пользовательской логики инкремента</param>
        /// <returns>данные о новом значении счетчика</returns>
        public SelroLia.DOCs.Model.References.Codifier.CounterLogic.CounterInfo GetNextCounterValue(ICounter registeredCounter, ICounterTokenParametersValuesProvider provider);
    }
}
