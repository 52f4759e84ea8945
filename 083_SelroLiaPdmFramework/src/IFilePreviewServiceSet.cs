namespace SelroLia.PdmFramework
{
    /// <summary>
    /// Service set of the file preview process. ServiceCollection.Load returns a set of this kind
    /// only when asked for a file preview one, and any other set only when not.
    /// </summary>
    public interface IFilePreviewServiceSet : IServiceSet
    {
    }
}
