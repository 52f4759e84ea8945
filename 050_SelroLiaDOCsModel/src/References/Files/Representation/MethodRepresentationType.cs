/*
 * How a file representation is made: none, auto-save, manually, or by a conversion service.
 */
namespace SelroLia.DOCs.Model.References.Files.Representation
{
    public enum MethodRepresentationType
    {
        None,
        AutoSave,
        Manually,
        ConversionService
    }
}
