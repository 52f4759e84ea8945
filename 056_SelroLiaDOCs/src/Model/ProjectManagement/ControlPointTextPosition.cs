/*
 * Lists where a control point's text can be placed, or None.
 */
namespace SelroLia.DOCs.Model.ProjectManagement
{
    public enum ControlPointTextPosition
    {
        None,
        Left,
        Right,
        Top,
        Bottom
    }
}
