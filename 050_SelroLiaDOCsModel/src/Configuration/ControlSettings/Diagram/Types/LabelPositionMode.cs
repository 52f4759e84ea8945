/*
 * Lists label positions, numbered implicitly from 0: Outside is 0 and RightColumn is 7.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    public enum LabelPositionMode
    {
        Outside,
        Inside,
        TwoColums,
        Center,
        LeftColumn,
        Left,
        Right,
        RightColumn
    }
}
