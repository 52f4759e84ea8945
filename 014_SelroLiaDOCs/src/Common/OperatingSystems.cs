/*
 * Target operating system, with Windows as the zero default and Linux as one.
 */
namespace SelroLia.DOCs.Common
{
    public enum OperatingSystems
    {
        Windows = 0,
        
        Linux = 1
    }
}
