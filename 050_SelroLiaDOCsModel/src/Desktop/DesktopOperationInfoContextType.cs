/*
 * Holds one context kind for desktop operation info, with the value 0.
 */
namespace SelroLia.DOCs.Model.Desktop
{
    public enum DesktopOperationInfoContextType
    {
        MoveFileReferenceObjectToStorage
    }
}
