/*
 * Lists three simple 2D series kinds: pie, nested donut and funnel.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Series
{
    public enum SeriesSimple2DType
    {
        Pie,
        NestedDonut,
        Funnel
    }
}
