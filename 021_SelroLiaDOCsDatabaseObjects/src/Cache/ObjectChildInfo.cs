/*
 * Distinguishes None, NonFolder and Folder with explicit values 0 to 2; None is the default value.
 */
namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public enum ObjectChildInfo
    {
        None = 0,
        NonFolder = 1,
        Folder = 2,
    }
}
