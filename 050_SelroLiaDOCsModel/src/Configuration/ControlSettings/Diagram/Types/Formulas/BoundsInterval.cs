namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Formulas
{
    /// <summary>
    /// Ограничение значения: нижняя и верхняя границы, null - граница не задана.
    /// </summary>
    /// <remarks>
    /// Written from PointsGroup, which limits the level and the argument of its points with it.
    /// </remarks>
    public sealed class BoundsInterval
    {
        public BoundsInterval(PointParameterValue minimum, PointParameterValue maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>Нижняя граница; null - не ограничена.</summary>
        public PointParameterValue Minimum { get; }

        /// <summary>Верхняя граница; null - не ограничена.</summary>
        public PointParameterValue Maximum { get; }

        /// <summary>
        /// Whether the value lies within the bounds, both ends included; a missing bound does not
        /// limit.
        /// </summary>
        public bool Contains(PointParameterValue value)
        {
            if (value is null)
                return false;

            return (Minimum is null || value.CompareTo(Minimum) >= 0)
                && (Maximum is null || value.CompareTo(Maximum) <= 0);
        }
    }
}
