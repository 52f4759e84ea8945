/*
 * Holds the one simple 3D series kind, Pie, which has the value 0.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Series
{
    public enum SeriesSimple3DType
    {
        Pie
    }
}
