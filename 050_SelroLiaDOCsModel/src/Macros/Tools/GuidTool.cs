using System;

namespace SelroLia.DOCs.Model.Macros.Tools
{
    /// <summary>
    /// Представляет основной класс для инструментов, описанных с помощью конфигурации и GUID.
    /// </summary>
    public class GuidTool : Tool
    {
        #region construction

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="GuidTool"/> по заданным <paramref name="name"/>,
        /// <paramref name="code"/> и <paramref name="guid"/>.
        /// </summary>
        /// <param name="name">Имя, используемое для отображения в пользовательском интерфейсе.</param>
        /// <param name="code">Код, который будет вставлен, когда пользователь выберет этот инструмент.</param>
        /// <param name="guid">GUID, описывающий этот инструмент.</param>
        public GuidTool(string name, string code, Guid guid)
            : base(name, code)
        {
            // The GUID identifies the item; the name and code are only shown and inserted.
            Guid = guid;
        }

        #endregion

        #region properties

        /// <summary>
        /// Возвращает GUID, описывающий этот инструмент.
        /// </summary>
        public Guid Guid { get; }

        #endregion

        #region override

        /// <summary>
        /// Возвращает признак того, что этот инструмент является групповым методом.
        /// </summary>
        public override bool IsGroupedMethod => false;

        #endregion
    }
}
