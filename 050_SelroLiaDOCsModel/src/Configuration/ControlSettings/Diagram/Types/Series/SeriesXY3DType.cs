namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Series
{
    /// <summary>
    /// Lists seven XY series kinds for a 3D diagram, from Bar to Point.
    /// </summary>
    public enum SeriesXY3DType
    {
        Bar,
        BarSideBySide,
        Area,
        AreaStacked,
        AreaFullStacked,
        Bubble,
        Point
    }
}
