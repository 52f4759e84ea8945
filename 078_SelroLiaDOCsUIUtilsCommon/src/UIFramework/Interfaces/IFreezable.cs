/*
 * Contract with a single Freeze method and no other members.
 */
namespace SelroLia.DOCs.UI.Utils.Common.UIFramework.Interfaces
{
    public interface IFreezable
    {
        void Freeze();
    }
}
