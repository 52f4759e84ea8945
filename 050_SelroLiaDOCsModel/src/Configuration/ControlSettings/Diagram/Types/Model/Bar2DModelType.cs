/*
 * Lists the drawing styles for a 2D diagram bar, numbered 0 to 10 in declaration order.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types.Model
{
    public enum Bar2DModelType
    {
        BorderlessGradient,
        BorderlessSimple,
        Flat,
        FlatGlass,
        GlassCylinder,
        Gradient,
        Outset,
        Quasi3D,
        Simple,
        SteelColumn,
        Transparent
    }
}
