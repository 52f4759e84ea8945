/*
 * Wraps a stored settings record as a named view owned by a settings container, classifies it as
 * default, shared or private, and decides which configurations may use it. Initialize copies the
 * record's fields and derives context membership and view type from the owner's application,
 * context, group, object and the connection's current configuration. SetType later changes the
 * type and keeps the default-configuration list in step with it. Equality and hashing go by Id,
 * while ordering and ToString go by Name, and view content is fetched from the server on each
 * request.
 */
namespace SelroLia.DOCs.Model.Configuration;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public class SettingsView<TSettings> : ISettingsView, IComparable<ISettingsView>, IComparable<SettingsView<TSettings>>
    where TSettings : class, new()
{
    internal SettingsView(SettingsContainer<TSettings> owner)
    {
        Owner = owner;
    }

    /// <summary>
    /// Must run after construction before the list-backed properties are read, since the list
    /// fields stay null until it assigns them.
    /// </summary>
    internal void Initialize(SelroLia.DOCs.Data.Settings settings)
    {
        Id = settings.Id;
        Name = settings.Name;
        Comment = settings.Comment;
        // A view of a common owner is never in the settings context; otherwise application,
        // context, group id and object id must all match the owner.
        IsInSettingsContext = !Owner.IsCommon && 
            SettingsContainer<TSettings>.Compare(settings.Application, Owner.Application) && 
            SettingsContainer<TSettings>.Compare(settings.Context, Owner.Context) && 
            settings.GroupId == Owner.ParameterGroupId && 
            settings.ObjectId == Owner.ObjectId;
        _configurationUseType = (ConfigurationUseType)settings.ConfigurationUseType;
        // Null lists from the record become empty lists, so later Contains calls and read-only
        // wrappers have a list to work on.
        _configurations = settings.Configurations ?? new List<Guid>();
        _defaultConfigurations = settings.DefaultConfigurations ?? new List<Guid>();
        var currentConfigurationGuid = Owner.Connection.CurrentConfiguration.Guid;

        Type = GetViewType(_defaultConfigurations, currentConfigurationGuid, settings.UserId);

        ShowOpenAsCommand = settings.ShowOpenAsCommand;
        AccessType = (SettingsViewAccessType)settings.AccessType;
        _users = settings.Users ?? new List<Guid>();
    }

    /// <summary>
    /// Default wins over the user id: with current configuration A, a list [Guid.Empty] or [A]
    /// gives Default, while a list [B] gives Shared for user id 0 and Private for user id 5.
    /// </summary>
    internal static SettingsViewType GetViewType(List<Guid> defaultConfigurations, Guid currentConfigurationGuid, int userId)
    {
        SettingsViewType type;

        if (defaultConfigurations != null && defaultConfigurations.Any(dc => dc == Guid.Empty || dc == currentConfigurationGuid))
        {
            type = SettingsViewType.Default;
        }
        else if (userId == 0)
        {
            type = SettingsViewType.Shared;
        }
        else
        {
            type = SettingsViewType.Private;
        }

        return type;
    }

    /// <summary>
    /// Choosing Default adds the current configuration's Guid once. Any other type removes both
    /// that Guid and Guid.Empty, so [Guid.Empty, A] with current A becomes empty and the view stops
    /// being default for every configuration.
    /// </summary>
    internal void SetType(SettingsViewType type)
    {
        Type = type;
        
        if (type == SettingsViewType.Default)
        {
            if (_defaultConfigurations == null)
            {
                _defaultConfigurations = new List<Guid> { Owner.Connection.CurrentConfiguration.Guid };
            }
            else if (!_defaultConfigurations.Contains(Owner.Connection.CurrentConfiguration.Guid))
            {
                _defaultConfigurations.Add(Owner.Connection.CurrentConfiguration.Guid);
            }
        }
        else if (_defaultConfigurations != null)
        {
            _defaultConfigurations.Remove(Owner.Connection.CurrentConfiguration.Guid);
            _defaultConfigurations.Remove(Guid.Empty);
        }
    }

    public SettingsContainer<TSettings> Owner { get; private set; }
    ISettingsContainer ISettingsView.Owner => Owner;

    public Guid Id { get; private set; }
    public string Name { get; private set; }
    public string Comment { get; private set; }
    public SettingsViewType Type { get; private set; }
    public bool IsDefault => Type == SettingsViewType.Default;
    /// <summary>
    /// Default views count as shared too; only Private is excluded.
    /// </summary>
    public bool IsShared => Type != SettingsViewType.Private;
    public bool IsInSettingsContext { get; private set; }
    
    public ConfigurationUseType ConfigurationUseType => _configurationUseType;
    public ReadOnlyCollection<Guid> Configurations => _configurations.AsReadOnly();
    public ReadOnlyCollection<Guid> DefaultConfigurations => _defaultConfigurations?.AsReadOnly();
    /// <summary>
    /// Needs both the Default type and Guid.Empty in the list; the list alone is not enough.
    /// </summary>
    public bool IsDefaultForAllConfigurations => IsDefault && _defaultConfigurations?.Contains(Guid.Empty) == true;

    public bool ShowOpenAsCommand { get; private set; }
    public SettingsViewAccessType AccessType { get; private set; }
    public ReadOnlyCollection<Guid> Users => _users.AsReadOnly();

    public bool CanUseInCurrentConfiguration()
    {
        return CanUseInConfiguration(Owner.Connection.CurrentConfiguration);
    }

    public bool CanUseInConfiguration(BaseConfiguration configuration)
    {
        if (configuration == null)
        {
            return false;
        }

        switch (this.ConfigurationUseType)
        {
            case ConfigurationUseType.DeniedForConfigurationList:
                // Under DeniedForConfigurationList the list holds exclusions: a configuration is
                // usable unless its Guid is listed. Under AllowedOnlyForConfigurationList the same
                // list holds inclusions instead.
                return !_configurations.Contains(configuration.Guid);
            case ConfigurationUseType.AllowedOnlyForConfigurationList:
                return _configurations.Contains(configuration.Guid);
            // Any other value, including an unknown integer cast from the stored record, denies
            // use.
            default:
                return false;
        }
    }

    public string GetData()
    {
        // Each call goes to the server; nothing is cached on the view.
        return Owner.Connection.Server.GetViewData(Id, null);
    }

    public static bool operator ==(SettingsView<TSettings> first, SettingsView<TSettings> second)
    {
        // The static Equals gives true when both are null and false when only one is, before
        // calling the override.
        return Equals(first, second);
    }

    public static bool operator !=(SettingsView<TSettings> first, SettingsView<TSettings> second)
    {
        return !(first == second);
    }

    public override bool Equals(object obj)
    {
        if (!(obj is SettingsView<TSettings> view))
        {
            // Objects that are not views of the same settings type fall back to reference
            // equality.
            return base.Equals(obj);
        }

        // Two views with the same Id are equal even if their names or types differ.
        bool result = Id == view.Id;

        return result;
    }

    public override int GetHashCode()
    {
        return Id.GetHashCode();
    }

    public override string ToString()
    {
        return Name;
    }

    public int CompareTo(SettingsView<TSettings> other)
    {
        // A null other compares this Name against null, which returns a positive value, so null
        // sorts first.
        return Name.CompareTo(other?.Name);
    }

    public int CompareTo(ISettingsView other)
    {
        // An ISettingsView of another settings type becomes null here and so sorts before this
        // view.
        return CompareTo(other as SettingsView<TSettings>);
    }

    private ConfigurationUseType _configurationUseType;
    private List<Guid> _configurations;
    private List<Guid> _defaultConfigurations;
    private List<Guid> _users;
}
