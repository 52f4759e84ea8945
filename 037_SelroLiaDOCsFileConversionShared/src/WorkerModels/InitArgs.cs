/*
 * Holds startup settings as seven string properties. Each defaults to empty rather than null, so
 * unset values serialize as empty strings.
 */
namespace SelroLia.DOCs.FileConversionShared.WorkerModels
{
    public class InitArgs
    {
        public string ModulePath { get; set; } = string.Empty;

        public string DocsClientRegistryKeyName { get; set; } = string.Empty;

        public string PathInRegistry { get; set; } = string.Empty;

        public string CADVersionFrom { get; set; } = string.Empty;

        public string CADVersionTo { get; set; } = string.Empty;

        public string IntegrationRule { get; set; } = string.Empty;

        public string ServerConnection { get; set; } = string.Empty;
    }
}
