namespace SelroLia.DOCs.Model.Processes.Objects
{
    /// <summary>
    /// Представялет из себя класс, который отображается в ListBox-e в окне "Сведения о маршруте".
    /// </summary>
    /// <typeparam name="T">Тип для отображения</typeparam>
    public class RoutingTableObject<T> : RoutingTableObject where T : class
    {
        /// <summary>
        /// Создает экземпляр RoutingTableObject
        /// </summary>
        public RoutingTableObject(T value)
            : base(value)
        {
        }

        /// <summary>
        /// Получает значение, которое представляет данный класс.
        /// </summary>
        public new T Value
        {
            // Yields null rather than throwing when the stored value is not a T.
            get { return base.Value as T; }
        }
    }
}
