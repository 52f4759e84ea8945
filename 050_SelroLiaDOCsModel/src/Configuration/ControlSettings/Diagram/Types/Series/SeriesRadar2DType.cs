/*
 * Names the three ways a 2D radar series is drawn: line, area or point.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Series
{
    public enum SeriesRadar2DType
    {
        Line,
        Area,
        Point
    }
}
