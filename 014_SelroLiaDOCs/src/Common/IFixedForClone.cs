/*
 * Read-write flag telling whether an object is fixed for cloning.
 */
namespace SelroLia.DOCs.Common
{
    public interface IFixedForClone
    {
        bool FixedForCloning { get; set; }
    }
}
