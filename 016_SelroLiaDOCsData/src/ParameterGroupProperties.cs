/*
 * Names the properties of a parameter group, from caption and visibility through stages,
 * revisions, links and search settings. Each member's number follows declaration order except
 * where one is set explicitly.
 */
namespace SelroLia.DOCs.Data
{
    // Server-side (SelroLia.DOCs.Data) twin of the client enum in DataExchange/Settings/ParameterGroupProperties.cs; members match so both ends exchange it by name.
    public enum ParameterGroupProperties
    {
        Caption,
        Comment,
        LogData,
        Icon,
        ObjectFormat,
        Visible,
        CheckAccess,
        SupportsDesktop,
        SupportsRecycleBin,
        /// <summary>
        /// The explicit 10 leaves 9 unused. SupportsRecycleBin is 8, and the members after this one
        /// count on from 10, so SupportsSystemObjects is 41. Adding two members above
        /// SupportsRecycleBin would push it to 10, the same value as this member.
        /// </summary>
        SupportsPrototypes = 10,
        SupportsOrder,
        SupportsOwner,
        SupportsSignature,
        UseAllSignatureTypes,
        SupportsStages,
        SupportsRevisions,
        SupportsExtendedParameters,
        SupportsMandatoryAccess,
        SupportsConfigurationSettings,
        SupportsDesignContexts,
        SupportsObjectsInstances,
        IsObjectsInstancesImpl,
        StageScheme,
        DefaultStage,
        UserControl,
        SelectionPath,
        CanChangeClass,
        AuthorAccessGroup,
        SupportsEncryption,
        RevisionNamingRuleGuid,
        SearchQueryLinkFilter,
        SearchQueryLinkPathToFilter,
        Configurator,
        SupportsActivityDates,
        SupportsApplicability,
        SupportsStructureTypes,
        LinkRequired,
        LinkVisibility,
        DoubleDirectionLink,
        IsAsymmetricLink,
        SupportsSystemObjects,
    }
}
