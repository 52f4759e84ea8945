/*
 * Lists the seven shapes of a 2D diagram marker, numbered 0 to 6.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Model
{
    public enum Marker2DModelType
    {
        Circle,
        Cross,
        Polygon,
        Ring,
        Square,
        Star,
        Triangle
    }
}
