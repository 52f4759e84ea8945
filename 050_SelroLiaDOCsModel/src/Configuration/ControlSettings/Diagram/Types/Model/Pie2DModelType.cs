/*
 * Lists six drawing styles for a 2D pie in a diagram.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Model
{
    public enum Pie2DModelType
    {
        BorderlessFlat,
        Flat,
        Glare,
        Glass,
        Glossy,
        Simple
    }
}
