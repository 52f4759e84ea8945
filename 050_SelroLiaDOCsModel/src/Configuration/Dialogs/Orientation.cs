/*
 * Horizontal or vertical orientation for dialogs, with Horizontal at 0.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }
    
}
