namespace SelroLia.DOCs.UI.Utils.Common.Helpers
{
    /// <summary>
    /// Значение компонента Value и описание DescriptionSource
    /// </summary>
    public class ValueDescription<T> : ValueDescription
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса ValueDescription <see cref="ValueDescription"/>
        /// </summary>
        /// <param name="name">Описание компонента для вывода пользователю</param>
        /// <param name="value">Значение компонента</param>
        public ValueDescription(string name, T value)
            : base(name, value)
        {
        }

        /// <summary>
        /// Значение компонента
        /// </summary>
        /// <value>
        /// Любой объект, который участвует в сборке объекта
        /// </value>
        public new T Value => (T)base.Value;
    }
}
