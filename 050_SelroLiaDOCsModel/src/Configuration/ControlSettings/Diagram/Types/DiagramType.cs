namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Вид диаграммы.
    /// </summary>
    public enum DiagramType
    {
        /// <summary>
        /// Диаграмма.
        /// </summary>
        XY2D,
        
        /// <summary>
        /// Сводная диаграмма.
        /// </summary>
        Simple2D,

        /// <summary>
        /// Полярная диаграмма.
        /// </summary>
        Polar2D,

        /// <summary>
        /// Лепестковая диаграмма.
        /// </summary>
        Radar2D,

        /// <summary>
        /// Объемная диаграмма.
        /// </summary>
        XY3D,
        
        /// <summary>
        /// Объемная сводная диаграмма.
        /// </summary>
        Simple3D
    }
}
