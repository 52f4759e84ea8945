using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.ObjectsComparison
{
    /// <summary>
    /// Содержит расширяющие функции для работы со сравнением стуруктур
    /// </summary>
    public static class ObjectsComparisonExt
    {
        /// <summary>
        /// Получить строковый ключ для сравнения.
        /// <br/> Здесь формируется строка из <b>Guid</b> и версии обьекта.
        /// </summary>
        /// <param name="referenceObject">Обьект справочника</param>
        /// <returns>Строка, по которой будет идти сравнение</returns>
        public static string GetComparisonKey(this ReferenceObject referenceObject)
        {
            // The version is part of the key, so the same object in two versions gives different
            // keys. For example, version 3 yields "{guid}_3" and version 4 yields "{guid}_4".
            return $"{referenceObject.Guid}_{referenceObject.SystemFields.Version}";
        }
    }
}
