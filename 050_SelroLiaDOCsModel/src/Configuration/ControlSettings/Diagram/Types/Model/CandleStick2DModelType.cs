/*
 * Lists five drawing styles for a 2D candlestick series.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Model
{
    public enum CandleStick2DModelType
    {
        Border,
        Flat,
        Glass,
        Simple,
        Thin
    }
}
