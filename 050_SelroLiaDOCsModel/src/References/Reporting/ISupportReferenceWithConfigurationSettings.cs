/*
 * Exposes one reference, read-only, to code inside this assembly.
 */
namespace SelroLia.DOCs.Model.References.Reporting
{
    internal interface ISupportReferenceWithConfigurationSettings
    {
        Reference Reference { get; }
    }
}
