namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    /// <summary>
    /// Палитры диаграммы.
    /// </summary>
    public enum PaletteType
    {
        /// <summary>
        /// Офисная.
        /// </summary>
        Office,
        
        /// <summary>
        /// Хамелеон.
        /// </summary>
        Chameleon,
        
        /// <summary>
        /// DXCharts.
        /// </summary>
        DXCharts,
        
        /// <summary>
        /// В тумане.
        /// </summary>
        InAFog,
        
        /// <summary>
        /// Цвета природы.
        /// </summary>
        NatureColors,
        
        /// <summary>
        /// Северные огни.
        /// </summary>
        NorthernLights,
        
        /// <summary>
        /// Пастельная.
        /// </summary>
        PastelKit,
        
        /// <summary>
        /// Терракотовый пирог.
        /// </summary>
        TerracottaPie,
        
        /// <summary>
        /// Деревья.
        /// </summary>
        TheTrees
    }
}
