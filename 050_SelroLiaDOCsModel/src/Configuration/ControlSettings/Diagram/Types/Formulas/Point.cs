namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Formulas
{
    /// <summary>
    /// Точка графика: аргумент и значение уровня.
    /// </summary>
    /// <remarks>
    /// Written from PointsGroup, whose points are "values of the level, each describing its
    /// point"; the argument may be a string, as <see cref="PointParameterValueEx"/> allows, the
    /// level is a number or a date (<see cref="PointParameterValue"/>).
    /// </remarks>
    public sealed class Point
    {
        public Point(PointParameterValueEx argument, PointParameterValue value, object additionalData = null)
        {
            Argument = argument;
            Value = value;
            AdditionalData = additionalData;
        }

        /// <summary>Аргумент точки.</summary>
        public PointParameterValueEx Argument { get; }

        /// <summary>Значение уровня точки.</summary>
        public PointParameterValue Value { get; }

        /// <summary>Дополнительные данные точки; null - данные группы.</summary>
        public object AdditionalData { get; }
    }
}
