namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    /// <summary>
    /// Статические помощники списков справочника, подключаемые через <c>using static</c>
    /// в читателях списков. Вызывающие их файлы пока не используют ни одного члена.
    /// </summary>
    public static class RefListExtensions
    {
    }
}
