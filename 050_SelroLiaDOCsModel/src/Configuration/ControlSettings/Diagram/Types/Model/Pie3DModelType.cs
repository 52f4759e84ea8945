/*
 * Lists five full outlines for a 3D pie at 0 to 4, then their semi versions in the same order at 5
 * to 9.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Model
{
    public enum Pie3DModelType
    {
        Rectangle,
        RoundedRectangle,
        Pentagon,
        Hexagon,
        Circle,
        SemiRectangle,
        SemiRoundedRectangle,
        SemiPentagon,
        SemiHexagon,
        SemiCircle
    }
}
