/*
 * An output view that can also be shown and switched to a category.
 */
namespace SelroLia.DOCs.Common
{
    public interface IGuiOutputView : IOutputView
    {
        void ShowOutputView();
        void ActivateCategory(string category);
    }
}
