/*
 * Lists four drawing styles for a 2D stock series.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Model
{
    public enum Stock2DModelType
    {
        Arrows,
        Drops,
        Flat,
        Thin
    }
}
