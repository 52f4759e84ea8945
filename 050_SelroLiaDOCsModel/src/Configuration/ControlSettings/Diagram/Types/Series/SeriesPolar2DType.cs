/*
 * Names the three ways a 2D polar series is drawn: line, area or point.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Series
{
    public enum SeriesPolar2DType
    {
        Line,
        Area,
        Point
    }
}
