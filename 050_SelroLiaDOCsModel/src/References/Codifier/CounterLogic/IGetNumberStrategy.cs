namespace SelroLia.DOCs.Model.References.Codifier.CounterLogic
{
    /// <summary>
    /// Strategy that returns the number text for an auto-numerator based on the object being
    /// created.
    /// </summary>
    public interface IGetNumberStrategy
    {
        /// <summary>
        /// Получение номера автонумератора в зависимости от контекста создания
        /// </summary>
        /// <param name="autoNumeratorReferenceObject">болванка автонумератора</param>
        /// <param name="contextReferenceObject">контекст создания</param>
        public string GetNumber(CodifierReferenceObject autoNumeratorReferenceObject, ReferenceObject contextReferenceObject);
    }
}
