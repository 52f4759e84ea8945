namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Formulas
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Группа точек на графике.
    /// </summary>
    public sealed class PointsGroup
    {
        /// <summary>
        /// Создаёт группу точек на графике.
        /// </summary>
        /// <param name="id">Значение, определяющее точку отсчёта для одновременного действия на все точки группы.</param>
        /// <param name="points">Массив значений уровня, каждый из которых описывает свою точку.</param>
        /// <param name="additionalData">Дополнительные данные, относящиеся ко всей группе.<br/>
        /// При значении null используются данные для всего графика, указанные в узле Chart.</param>
        /// <param name="groupBounds">Ограничение значения уровня для всех точек группы.<br/>
        /// При значении null используется ограничение, указанное в Chart.</param>
        /// <param name="argumentBounds">Ограничение значения части параметра для всех точек группы.<br/>
        /// При значении null используется ограничение, указанное в Chart.</param>
        public PointsGroup(Guid id, List<Point> points, object additionalData, BoundsInterval groupBounds,
            BoundsInterval argumentBounds)
        {
            // Dragging uses this anchor to move every point of the group together.
            Id = id;
            // The caller's list is stored by reference, not copied, so later changes to that list
            // are visible through Points.
            Points = points;
            // Null means the data given for the whole chart in Chart is used.
            AdditionalData = additionalData;
            // A null value is kept as is; null bounds mean the limits from Chart apply, so code
            // reading GroupBounds or ArgumentBounds must handle null.
            GroupBounds = groupBounds;
            ArgumentBounds = argumentBounds;
        }

        /// <summary>
        /// Идентификатор точки отсчёта для одновременного действия на все точки группы при перетаскивании.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Массив значений уровня, каждый из которых описывает свою точку.
        /// </summary>
        public List<Point> Points { get; }

        /// <summary>
        /// Ограничение значения уровня для определённой области графика.
        /// </summary>
        public BoundsInterval GroupBounds { get; }

        /// <summary>
        /// Ограничение значения параметра для определённой области графика.
        /// </summary>
        public BoundsInterval ArgumentBounds { get; }

        /// <summary>
        /// Дополнительные данные, относящиеся к определённой области графика.
        /// </summary>
        public object AdditionalData { get; }
    }
}
