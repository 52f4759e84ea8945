/*
 * Lists, for each kind of model element, which properties an export may name explicitly. The
 * settings classes check candidate values against these arrays with Enumerable.Contains, a linear
 * scan that stays cheap at these sizes. Link backs ExportLinkSettings, TableOneToOne backs
 * ExportParameterGroupSettings and Parameter backs ExportParameterSettings. Adding a value to one
 * of these arrays makes it selectable in the matching class, and removing one makes AddProperty
 * reject it.
 */
namespace SelroLia.DOCs.Model.DataExchange.Settings;

using Structure;

public static class ExportProperties
{
    /// <summary>
    /// Thirty parameter-group properties; all eight entries of TableOneToMany are drawn from this
    /// list.
    /// </summary>
    public static readonly ParameterGroupProperties[] Reference =
    [
        ParameterGroupProperties.Caption,
        ParameterGroupProperties.Comment,
        ParameterGroupProperties.LogData,
        ParameterGroupProperties.Icon,
        ParameterGroupProperties.ObjectFormat,
        ParameterGroupProperties.Visible,
        ParameterGroupProperties.CheckAccess,
        ParameterGroupProperties.SupportsDesktop,
        ParameterGroupProperties.SupportsRecycleBin,
        ParameterGroupProperties.SupportsPrototypes,
        ParameterGroupProperties.SupportsOrder,
        ParameterGroupProperties.SupportsSignature,
        ParameterGroupProperties.UseAllSignatureTypes,
        ParameterGroupProperties.SupportsStages,
        ParameterGroupProperties.SupportsRevisions,
        ParameterGroupProperties.SupportsExtendedParameters,
        ParameterGroupProperties.SupportsMandatoryAccess,
        ParameterGroupProperties.SupportsConfigurationSettings,
        ParameterGroupProperties.SupportsDesignContexts,
        ParameterGroupProperties.SupportsObjectsInstances,
        ParameterGroupProperties.IsObjectsInstancesImpl,
        ParameterGroupProperties.StageScheme,
        ParameterGroupProperties.CanChangeClass,
        ParameterGroupProperties.AuthorAccessGroup,
        ParameterGroupProperties.SupportsEncryption,
        ParameterGroupProperties.RevisionNamingRuleGuid,
        ParameterGroupProperties.Configurator,
        ParameterGroupProperties.SupportsActivityDates,
        ParameterGroupProperties.SupportsApplicability,
        ParameterGroupProperties.SupportsStructureTypes
    ];

    /// <summary>
    /// Eight entries, a subset of Reference; the two entries of TableOneToOne are in turn a subset
    /// of this list.
    /// </summary>
    public static readonly ParameterGroupProperties[] TableOneToMany =
    [
        ParameterGroupProperties.Caption,
        ParameterGroupProperties.Comment,
        ParameterGroupProperties.Icon,
        ParameterGroupProperties.ObjectFormat,
        ParameterGroupProperties.SupportsOrder,
        ParameterGroupProperties.SupportsSignature,
        ParameterGroupProperties.UseAllSignatureTypes,
        ParameterGroupProperties.CanChangeClass
    ];
	
	/// <summary>
	/// Only Caption and Comment, so ExportParameterGroupSettings can select nothing else.
	/// </summary>
	public static readonly ParameterGroupProperties[] TableOneToOne =
	[
		ParameterGroupProperties.Caption,
		ParameterGroupProperties.Comment
	];

	/// <summary>
	/// Nine entries; Caption is the only one shared with the other ParameterGroupProperties arrays,
	/// and the rest are link values such as LinkRequired and DoubleDirectionLink.
	/// </summary>
	public static readonly ParameterGroupProperties[] Link =
	[
		ParameterGroupProperties.Caption,
		ParameterGroupProperties.UserControl,
		ParameterGroupProperties.SelectionPath,
		ParameterGroupProperties.SearchQueryLinkFilter,
		ParameterGroupProperties.SearchQueryLinkPathToFilter,
		ParameterGroupProperties.LinkRequired,
		ParameterGroupProperties.LinkVisibility,
		ParameterGroupProperties.DoubleDirectionLink,
		ParameterGroupProperties.IsAsymmetricLink
	];
	
	/// <summary>
	/// Twenty ClassProperties values, an enum different from the one in the other arrays, so this
	/// list cannot be mixed with the parameter-group lists.
	/// </summary>
	public static readonly ClassProperties[] Class =
	[
		ClassProperties.Name,
		ClassProperties.Comment,
		ClassProperties.Icon,
		ClassProperties.Sealed,
		ClassProperties.Abstract,
		ClassProperties.UseBaseClassIcon,
		ClassProperties.CanCreateInRoot,
		ClassProperties.PropertiesDisplayType,
		ClassProperties.CreateFromPrototype,
		ClassProperties.SupportsSaveAndCreate,
		ClassProperties.ChangeCommandVisible,
		ClassProperties.UniqueIndex,
		ClassProperties.StageScheme,
		ClassProperties.DefaultStage,
		ClassProperties.Attributes,
		ClassProperties.CanChange,
		ClassProperties.InheritMasterClasses,
		ClassProperties.Hidden,
		ClassProperties.ObjectFormat,
		ClassProperties.SupportMultiAttachment
	];

	/// <summary>
	/// Sixteen ParameterProperties values; ExportParameterSettings.AddProperty accepts exactly
	/// these.
	/// </summary>
	public static readonly ParameterProperties[] Parameter =
	[
		ParameterProperties.Caption,
		ParameterProperties.Comment,
		ParameterProperties.IsRequired,
		ParameterProperties.DefaultValue,
		ParameterProperties.IsVisible,
		ParameterProperties.Nullable,
		ParameterProperties.EditType,
		ParameterProperties.Length,
		ParameterProperties.IsIndexed,
		ParameterProperties.IsFullTextSearchEnabled,
		ParameterProperties.Unit,
		ParameterProperties.ListType,
		ParameterProperties.ListValues,
		ParameterProperties.UserControl,
		ParameterProperties.Certificate,
		ParameterProperties.Range
	];
}
