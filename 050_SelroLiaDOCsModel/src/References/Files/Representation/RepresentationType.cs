/*
 * Role of a file representation: none (0), master file (1) or secondary (2).
 */
namespace SelroLia.DOCs.Model.References.Files.Representation
{
    public enum RepresentationType
    {
        No = 0,
        MasterFile = 1,
        Secondary = 2
    }
}
