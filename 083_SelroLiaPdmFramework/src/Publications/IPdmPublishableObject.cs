namespace SelroLia.PdmFramework.Publications
{
    /// <summary>
    /// An object that can be the source or the target of a publication (see IPublicationService).
    /// </summary>
    public interface IPdmPublishableObject
    {
    }
}
