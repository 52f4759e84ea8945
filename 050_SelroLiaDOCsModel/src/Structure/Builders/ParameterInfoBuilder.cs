/*
 * Edits one parameter definition by working on a cloned data object (Data) behind validated
 * properties, and writes that object back through the connection's server when Save or SaveAsync
 * runs. The edit constructor wraps an existing parameter. The two group constructors start a new
 * parameter, either blank or copied from another, and leave ParameterInfo null so the first save
 * creates it. After a save the builder either registers the new wrapper in its group and refreshes
 * one-to-one parameters of the affected classes, or refreshes the existing wrapper; it then drops
 * the working copy so the next property access re-clones the saved state. The nested ValueList
 * keeps removed entries so the saved list also carries deletions. The static Delete and
 * DeleteAsync methods validate a parameter and remove it from the server and its group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Structure;
using SelroLia.DOCs.Model.Localizing;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Units;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure.ExtendedParameters;
using AliasedParameterInfo = SelroLia.DOCs.Model.Internal.Structure.AliasedParameterInfo;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;

namespace SelroLia.DOCs.Model.Structure.Builders
{
    /// <summary>
    /// State is split between the cloned data object behind Data, which holds the persisted
    /// columns, and the typed fields _unit and _defaultValue. The Unit and DefaultValue setters
    /// keep those fields in step with Data.UnitGuid and the string in Data.DefaultValue.
    /// </summary>
    public class ParameterInfoBuilder
    {
        /// <summary>
        /// Working copy sent to the server. Save sets it to null afterwards, so the next Data
        /// access clones it again from ParameterInfo.Source.
        /// </summary>
        private SelroLia.DOCs.Data.ParameterInfo _parameterInfo;
        private Unit _unit;
        /// <summary>
        /// Typed default value; Data.DefaultValue holds only its string form, produced by
        /// Type.ConvertToString.
        /// </summary>
        private object _defaultValue;

        /// <summary>
        /// Null until a list is loaded by ParameterValueList, built by CopyFrom or switched on
        /// through ContainsValueList; PrepareValuesListData turns it into server list data.
        /// </summary>
        protected ValueList ValuesList { get; set; }
        protected ParameterRangeInfo RangeInfo { get; set; }

        /// <summary>
        /// Per-type stash of value lists that were switched off through ContainsValueList, so
        /// switching the list back on for the same type restores its entries.
        /// </summary>
        private Dictionary<ParameterType, ValueList> _oldValueListMap;
        /// <summary>
        /// Type read at the end of the edit constructor; it stays null for the new and copy
        /// constructors, where the type-change checks use other paths.
        /// </summary>
        private readonly ParameterType _initialType;

        /// <summary>
        /// Validation runs before any field is set, so a failing check leaves no builder. Reading
        /// Type on the last line goes through Data, which clones ParameterInfo.Source, so the
        /// working copy exists from construction on.
        /// </summary>
        public ParameterInfoBuilder(ParameterInfo parameterInfo)
        {
            if (parameterInfo == null)
                throw new ArgumentNullException(nameof(parameterInfo));
            if (!IsExtendedParameterBuilder) ParameterGroupValidator.ThrowIfShouldDeactivateReference(parameterInfo.Group);
            ParameterInfoValidator.ThrowIfCannotEditSystemObject(parameterInfo);
            ParameterGroup = parameterInfo.Group;
            ParameterInfo = parameterInfo;
            // Unit and default value are taken as typed values from the live parameter, because
            // the cloned data holds only the unit GUID and the default as a string.
            _unit = ParameterInfo.Unit;
            _defaultValue = ParameterInfo.DefaultValue;
            _initialType = Type;
        }

        /// <summary>
        /// Starts a blank parameter in the group. ParameterInfo stays null, so IsAdded is true and
        /// Save creates the parameter. Reset with NVarChar sets the typed default and clears the
        /// unit, matching the NVarChar template that BuildParameterInfo builds next.
        /// </summary>
        public ParameterInfoBuilder(ParameterGroup parameterGroup)
        {
            if (parameterGroup == null) throw new ArgumentNullException(nameof(parameterGroup));

            ParameterGroupValidator.ThrowIfNotIsReference(parameterGroup);
            if (!IsExtendedParameterBuilder) ParameterGroupValidator.ThrowIfShouldDeactivateReference(parameterGroup);
            ParameterGroup = parameterGroup;
            Reset(ParameterType.NVarChar);
            _parameterInfo = BuildParameterInfo(ParameterGroup);
        }

        /// <summary>
        /// Starts a new parameter in parameterGroup from sourceParameter's settings. ParameterInfo
        /// stays null, so IsAdded is true and CopyFrom gives the copy a fresh key.
        /// </summary>
        public ParameterInfoBuilder(ParameterGroup parameterGroup, ParameterInfo sourceParameter)
        {
            if (parameterGroup == null) throw new ArgumentNullException(nameof(parameterGroup));
            if (sourceParameter == null) throw new ArgumentNullException(nameof(sourceParameter));
            if (!IsExtendedParameterBuilder)
            {
                ParameterGroupValidator.ThrowIfShouldDeactivateReference(parameterGroup);
                ParameterInfoValidator.ThrowIfExtendedParameter(sourceParameter);
            }

            ParameterGroup = parameterGroup;
            CopyFrom(sourceParameter);
        }

        /// <summary>
        /// Clones the source's data, clears its system type and sets the group id. The key is kept
        /// only when an existing parameter is being edited, so saving overwrites that parameter
        /// with the source's settings. A new builder gets its own list built from the source's
        /// CreateNewValues. An existing list is merged by key through SetValues, which reuses
        /// matching entries and marks the rest as deleted. Only an existing parameter is marked
        /// modified, because Save always runs for added builders.
        /// </summary>
        public virtual void CopyFrom(ParameterInfo sourceParameter)
        {
            if (sourceParameter == null) throw new ArgumentNullException(nameof(sourceParameter));

            _parameterInfo = BuildParameterInfo(sourceParameter.Source);
            _parameterInfo.SystemType = SelroLia.DOCs.Data.SystemObjectType.None;
            // Added builders get a new key so the server creates a row. Otherwise the edited
            // parameter's own key is used, so the save updates it instead of the source.
            _parameterInfo.Key = IsAdded ? new GuidKey() : ParameterInfo.Source.Key;
            // Extended builders may have no group and then save with group id 0. Other builders
            // require a group.
            Data.GroupId = !IsExtendedParameterBuilder
                ? ParameterGroup.Id
                : ParameterGroup?.Id ?? 0;

            _unit = sourceParameter.Unit;
            _defaultValue = sourceParameter.DefaultValue;

            // Going through the property stashes any list already held in OldValueListMap and sets
            // ListType to None, so the copy carries no list.
            if (sourceParameter.ValueList == null)
                ContainsValueList = false;
            else
            {
                if (ValuesList == null)
                {
                    ValuesList = new ValueList(this);
                    ParameterValueList.UpdateFrom(sourceParameter.ValueList.CreateNewValues());
                }
                else
                {
                    if (ParameterInfo == sourceParameter)
                    {
                        ParameterValueList.SetValues(sourceParameter.ValueList);
                    }
                    ParameterValueList.SetValues(sourceParameter.ValueList.CreateNewValues());
                }
                // The same list-type flags go to the working list and to Data, so
                // ContainsValueList and PrepareValuesListData agree.
                Data.ListType = ValuesList._type = sourceParameter.ValueList._type;
            }

            if (!IsAdded)
                SetModified();
        }
        /// <summary>
        /// The map is created on first use. PrepareValuesListData sets it to null when there is no
        /// list, and the next access then starts an empty map.
        /// </summary>
        private Dictionary<ParameterType, ValueList> OldValueListMap
        {
            get
            {
                if (_oldValueListMap == null)
                {
                    _oldValueListMap = new Dictionary<ParameterType, ValueList>();
                }
                return _oldValueListMap;
            }
            set
            {
                _oldValueListMap = value;
            }
        }

        /// <summary>
        /// The working copy is created on demand by cloning ParameterInfo.Source. It throws only
        /// when there is no working copy and no existing parameter to clone from. After a save,
        /// ParameterInfo is set, so access clones the refreshed state.
        /// </summary>
        protected SelroLia.DOCs.Data.ParameterInfo Data
        {
            get
            {
                if (_parameterInfo == null)
                {
                    if (ParameterInfo == null)
                        throw new InvalidOperationException();
                    _parameterInfo = BuildParameterInfo(ParameterInfo.Source);
                }
                return _parameterInfo;
            }
        }

        /// <summary>
        /// Empty data object carrying only the group id and an empty certificate GUID. It is
        /// virtual so derived builders can fill in more fields.
        /// </summary>
        protected virtual SelroLia.DOCs.Data.ParameterInfo CreateParameterInfoTemplate(int groupId) =>
            new SelroLia.DOCs.Data.ParameterInfo
            {
                GroupId = groupId,
                CertificateGuid = Guid.Empty
            };

        /// <summary>
        /// Cloning keeps edits away from the live parameter's data until Save sends them.
        /// </summary>
        protected virtual SelroLia.DOCs.Data.ParameterInfo BuildParameterInfo(SelroLia.DOCs.Data.ParameterInfo sourceParameterInfo)
        {
            return (SelroLia.DOCs.Data.ParameterInfo)sourceParameterInfo.Clone();
        }

        /// <summary>
        /// Blank NVarChar definition: ResetParameterInfo fills the type-dependent columns, then the
        /// parameter is made visible and editable from the UI, with empty field name, caption and
        /// format.
        /// </summary>
        protected virtual SelroLia.DOCs.Data.ParameterInfo BuildParameterInfo(ParameterGroup parameterGroup)
        {
            var parameterInfo = CreateParameterInfoTemplate(parameterGroup.Id);

            ResetParameterInfo(parameterInfo, ParameterType.NVarChar);

            parameterInfo.IsVisible = true;
            parameterInfo.EditType = SelroLia.DOCs.Data.ParameterEditType.ChangeFromUIAllowed;
            parameterInfo.FieldName = string.Empty;
            parameterInfo.Caption = string.Empty;
            parameterInfo.Format = string.Empty;

            return parameterInfo;
        }

        /// <summary>
        /// Resets only the builder-side typed fields. The Data columns are reset by
        /// ResetParameterInfo, and the Type setter calls both.
        /// </summary>
        protected void Reset(ParameterType type)
        {
            if (type.DefaultNullable)
                _defaultValue = null;
            else
                _defaultValue = type.DefaultValue;
            _unit = null;
        }

        /// <summary>
        /// Sized string types that are not always max size get length 255; every other type gets
        /// -1, the same value MaxLength uses for unlimited. A nullable type gets an empty default
        /// string; a non-nullable one gets its type default converted to a string. Format, index,
        /// unit and full-text search are cleared. List type and edit type are left as they were.
        /// </summary>
        protected virtual void ResetParameterInfo(SelroLia.DOCs.Data.ParameterInfo parameterInfo, ParameterType type)
        {
            parameterInfo.ParameterType = type.TypeId;
            if (type.SupportsSize && type.IsString && !type.AlwaysMaxSize)
                parameterInfo.Length = 255;
            else
                parameterInfo.Length = -1;

            parameterInfo.Nullable = type.DefaultNullable;
            if (parameterInfo.Nullable)
                parameterInfo.DefaultValue = string.Empty;
            else
                parameterInfo.DefaultValue = type.ConvertToString(type.DefaultValue);

            parameterInfo.Format = string.Empty;
            parameterInfo.IsIndexed = false;
            parameterInfo.UnitGuid = Guid.Empty;
            parameterInfo.IsFullTextSearchEnabled = false;
        }

        public ParameterInfo ParameterInfo { get; internal set; }

        public ParameterGroup ParameterGroup { get; private set; }

        public virtual ServerConnection Connection => ParameterGroup.Connection;

        /// <summary>
        /// Stays true until Save assigns the wrapper created from the server's result.
        /// </summary>
        public bool IsAdded => ParameterInfo == null;

        protected void SetModified()
        {
            IsModified = true;
        }

        public bool IsModified { get; protected set; }

        public virtual bool IsExtendedParameterBuilder => false;

        public virtual bool IsVirtualParameterBuilder => false;

        /// <summary>
        /// Returns early when an existing parameter has no changes. List and range data are folded
        /// into Data first, because only Data is sent. The server's returned data becomes the
        /// working copy. New parameters are wrapped and added to the group; existing ones are
        /// refreshed. AfterSave runs before the working copy is dropped.
        /// </summary>
        public virtual void Save()
        {
            if (!IsModified && !IsAdded)
                return;

            PrepareValuesListData();
            PrepareRangeInfo();

            _parameterInfo = Connection.Server.SaveParameterInfo(Data);
            // Captured here because assigning ParameterInfo below turns IsAdded false, and
            // AfterSave must know that this save created the parameter.
            var isAdded = IsAdded;
            if (IsAdded && ParameterGroup != null)
            {
                ParameterInfo = ParameterInfoFactory.CreateUserParameterInfo(Connection, _parameterInfo, ParameterGroup);
                ParameterGroup.AddParameter(ParameterInfo);
                ClassTree classTree = ParameterGroup.Classes;
                // A one-to-one table group's parameters appear on its master group, so the master
                // refreshes them and the master's classes are the ones refreshed below.
                if (ParameterGroup.IsTableOneToOne)
                {
                    ParameterGroup.MasterGroup.RefreshOneToOneParameters();
                    classTree = ParameterGroup.MasterGroup.Classes;
                }
                if (classTree != null)
                {
                    foreach (ClassObject classObject in classTree.AllClasses)
                        classObject.RefreshOneToOneParameters();
                }
            }
            else
            {
                ParameterInfo.Refresh(_parameterInfo);
            }

            AfterSave(_parameterInfo, isAdded);

            // Dropping the working copy makes the next Data access clone from the refreshed
            // ParameterInfo.Source.
            _parameterInfo = null;
        }

        /// <summary>
        /// Follows the same steps as Save, with the server call awaited. ConfigureAwait(false) lets
        /// the steps after the await run off the caller's context.
        /// </summary>
        public virtual async Task SaveAsync(CancellationToken token = default)
        {
            if (!IsModified && !IsAdded) return;

            PrepareValuesListData();
            PrepareRangeInfo();

            var parameterInfo = await ParameterGroup.Connection.Server.SaveParameterInfoAsync(Data, token).ConfigureAwait(false);
            _parameterInfo = parameterInfo;

            bool isAdded = IsAdded;

            if (IsAdded)
            {
                ParameterInfo = ParameterInfoFactory.CreateUserParameterInfo(ParameterGroup.Connection, _parameterInfo, ParameterGroup);
                ParameterGroup.AddParameter(ParameterInfo);
                ClassTree classTree = ParameterGroup.Classes;
                if (ParameterGroup.IsTableOneToOne)
                {
                    ParameterGroup.MasterGroup.RefreshOneToOneParameters();
                    classTree = ParameterGroup.MasterGroup.Classes;
                }
                if (classTree != null)
                {
                    foreach (ClassObject classObject in classTree.AllClasses)
                        classObject.RefreshOneToOneParameters();
                }
            }
            else
            {
                ParameterInfo.Refresh(_parameterInfo);
            }

            AfterSave(_parameterInfo, isAdded);

            _parameterInfo = null;
        }

        /// <summary>
        /// Sends the list type and the current list: live entries in order, followed by deleted
        /// ones. When an existing parameter's type has changed and a list for the original type was
        /// stashed, that list is cleared, which moves its entries to its deleted set, and they are
        /// appended as deletions. Example: type A with list [x, y] is switched off, the type is
        /// changed to B, a new list is switched on and z is added; the save sends z with order 0,
        /// then x and y as deleted.
        /// </summary>
        private void PrepareValuesListData()
        {
            if (ValuesList != null)
            {
                Data.ListType = ValuesList._type;
                Data.ListValues = ValuesList.ToServerList();
                if (_initialType != null && Type != _initialType
                    && OldValueListMap.TryGetValue(_initialType, out var tempValues))
                {
                    tempValues.Clear();
                    var array = tempValues.ToServerList();
                    Data.ListValues.AddRange(array);
                }
            }
            else OldValueListMap = null;
        }

        /// <summary>
        /// A range is sent only when RangeInfo exists, which happens once ParameterRangeInfo has
        /// been read or a derived class has set it.
        /// </summary>
        private void PrepareRangeInfo()
        {
            if (RangeInfo != null)
            {
                RangeInfo rangeInfo = new RangeInfo
                {
                    Key = new GuidKey(RangeInfo.Id, RangeInfo.Guid),
                    Name = RangeInfo.Name,
                    MinParameterId = RangeInfo.MinParameterId,
                    MaxParameterId = RangeInfo.MaxParameterId
                };
                Data.RangeInfo = rangeInfo;
            }
        }

        /// <summary>
        /// Hook called with the server-returned data and whether this save created the parameter,
        /// after the wrapper has been created or refreshed.
        /// </summary>
        protected virtual void AfterSave(SelroLia.DOCs.Data.ParameterInfo parameterInfo, bool isAdded)
        {
        }

        /// <summary>
        /// Validates first, then deletes on the server and removes the parameter from its group.
        /// For an extended parameter that supports aliases, the alias links are read before the
        /// server delete and removed from the group after it. For other extended parameters, the
        /// alias is first detached from its master, and the server delete runs only if the group
        /// still lists the parameter's GUID.
        /// </summary>
        public static void Delete(ParameterInfo parameter)
        {
            ValidateDelete(parameter);

            if (parameter.IsExtended && parameter.Group != null)
            {
                if (parameter.IsSupportedAliases)
                {
                    var aliasedParameterLinks = parameter.Connection.ExtendedParameters.GetExtendedParameterInfoAliases(parameter);
                    parameter.Connection.Server.DeleteParameterInfo(parameter.Id);
                    ExtendedParametersManager.RemoveAliasesFromParameterGroup(parameter.Group, aliasedParameterLinks);
                }
                else
                {
                    if (parameter is AliasedParameterInfo aliasedParameter && aliasedParameter.Alias != null)
                    {
                        aliasedParameter.MasterParameterInfo?.RemoveAlias(aliasedParameter.Alias);
                    }

                    // A parameter missing from the group's list is not deleted on the server, but
                    // it is still removed from the group below.
                    if (parameter.Group.Parameters.Contains(parameter.Guid))
                        parameter.Connection.Server.DeleteParameterInfo(parameter.Id);
                }
            }
            else
            {
                parameter.Connection.Server.DeleteParameterInfo(parameter.Id);
            }

            // Without a group there is nothing local to update.
            if (parameter.Group == null) return;

            parameter.Group.RemoveParameter(parameter);
            // If the removed parameter was the group's default visible one, the group source's
            // DefaultParameterId is reset to 0.
            if (parameter.Group.DefaultVisibleParameter == parameter)
            {
                parameter.Group.Source.DefaultParameterId = 0;
            }
        }

        /// <summary>
        /// Mirrors Delete with the server calls awaited, in the same order.
        /// </summary>
        public static async Task DeleteAsync(ParameterInfo parameter, CancellationToken token = default)
        {
            ValidateDelete(parameter);

            if (parameter.IsExtended && parameter.Group != null)
            {
                if (parameter.IsSupportedAliases)
                {
                    var aliases = await parameter.Connection.ExtendedParameters.GetExtendedParameterInfoAliasesAsync(parameter, token)
                        .ConfigureAwait(false);
                    await parameter.Connection.Server.DeleteParameterInfoAsync(parameter.Id, token).ConfigureAwait(false);
                    ExtendedParametersManager.RemoveAliasesFromParameterGroup(parameter.Group, aliases);
                }
                else
                {
                    if (parameter is AliasedParameterInfo aliasedParameter && aliasedParameter.Alias != null)
                    {
                        aliasedParameter.MasterParameterInfo?.RemoveAlias(aliasedParameter.Alias);
                    }

                    if (parameter.Group.Parameters.Contains(parameter.Guid))
                        await parameter.Connection.Server.DeleteParameterInfoAsync(parameter.Id, token).ConfigureAwait(false);
                }
            }
            else
            {
                await parameter.Connection.Server.DeleteParameterInfoAsync(parameter.Id).ConfigureAwait(false);
            }

            if (parameter.Group == null) return;

            parameter.Group.RemoveParameter(parameter);
            if (parameter.Group.DefaultVisibleParameter == parameter)
            {
                parameter.Group.Source.DefaultParameterId = 0;
            }
        }

        /// <summary>
        /// Every check runs before any server call, in this order: null parameter, missing
        /// connection, system parameter, active reference group (only for parameters that are
        /// neither extended nor virtual), system object, unique-index parameter.
        /// </summary>
        private static void ValidateDelete(ParameterInfo parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            if (parameter.Connection == null)
                throw new InvalidOperationException($"{nameof(parameter)}.{nameof(ParameterInfo.Connection)} is null");

            ParameterInfoValidator.ThrowIfTryDeleteSystemParameter(parameter);

            if (!parameter.IsExtended && !parameter.IsVirtual) ParameterGroupValidator.ThrowIfReferenceIsActive(parameter.Group);

            ParameterInfoValidator.ThrowIfTryDeleteSystemObject(parameter);
            ParameterInfoValidator.ThrowIfTryDeleteUniqueIndexParameter(parameter);
        }

        /// <summary>
        /// Read from Data's type id on every access. Setting the same type does nothing. For an
        /// existing parameter, the original type must support conversion to the new one. A change
        /// resets the typed default and unit, then the Data columns, so index, unit, format and
        /// full-text search are dropped, and length and nullability return to the new type's
        /// defaults.
        /// </summary>
        public ParameterType Type
        {
            get
            {
                return ParameterType.GetType(Data.ParameterType);
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));

                if (Type != value)
                {
                    if (!IsAdded && !(_initialType ?? ParameterType.GetType(ParameterInfo.Source.ParameterType)).SupportsConversionTo(value))
                        throw new ArgumentException(string.Format(Resources.Strings.Messages.CannotConvertType, Type, value), nameof(value));

                    Reset(value);

                    ResetParameterInfo(Data, value);

                    SetModified();
                }
            }
        }

        /// <summary>
        /// Stored in Data.Caption after trimming; null is stored as an empty string, and any name
        /// containing "-&gt;" is rejected. Example: "  Mass " is stored as "Mass".
        /// </summary>
        public string Name
        {
            get
            {
                return Data.Caption;
            }
            set
            {
                if (Name != value)
                {
                    if (value != null)
                    {
                        if (value.Contains("->"))
                            throw new ArgumentException(Resources.Strings.Messages.IncorrectParameterName, nameof(value));
                    }

                    Data.Caption = value == null ? string.Empty : value.Trim();
                    SetModified();
                }
            }
        }

        public virtual string Comment
        {
            get
            {
                return Data.Comment;
            }
            set
            {
                if (Comment != value)
                {
                    Data.Comment = value;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Zero is rejected. Any negative value means unlimited and is stored as -1, but only for
        /// types that support max size. Example: -5 on such a type is stored as -1. Types without
        /// size support, or always at max size, throw on any change.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return Data.Length;
            }
            set
            {
                if (MaxLength != value)
                {
                    if (!Type.SupportsSize || Type.AlwaysMaxSize)
                        throw new NotSupportedException(string.Format(Resources.Strings.Messages.ParameterTypeDoesNotSupportSize, Type));

                    if (value == 0)
                        throw new ArgumentOutOfRangeException(nameof(value), Resources.Strings.Messages.LengthCannotBe0);

                    if (value < 0)
                    {
                        if (!Type.SupportsMaxSize)
                            throw new ArgumentException(string.Format(Resources.Strings.Messages.UnlimitedLengthError, Type), nameof(value));
                        value = -1;
                    }

                    Data.Length = value < 0 ? -1 : value;
                    SetModified();
                }
            }
        }

        public string ParameterFormat
        {
            get
            {
                return Data.Format;
            }
            set
            {
                if (ParameterFormat != value)
                {
                    Data.Format = value;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Null or empty values skip the checks; any other value must pass
        /// CheckFieldNameRestrictions.
        /// </summary>
        public string FieldName
        {
            get
            {
                return Data.FieldName;
            }
            set
            {
                if (FieldName == value)
                    return;

                if (!string.IsNullOrEmpty(value))
                {
                    string message = CheckFieldNameRestrictions(value);
                    if (!string.IsNullOrEmpty(message)) throw new ArgumentException(message, nameof(value));
                }

                Data.FieldName = value;
                SetModified();
            }
        }

        /// <summary>
        /// Filled on first use with ASCII letters, underscore and hyphen. Digits are handled
        /// separately by CheckFieldNameRestrictions.
        /// </summary>
        protected static HashSet<char> AllowedCharsForName;
        protected static void InitAllowedChars()
        {
            if (AllowedCharsForName != null) return;

            AllowedCharsForName = new HashSet<char>();

            for (char ch = 'a'; ch <= 'z'; ++ch) AllowedCharsForName.Add(ch);
            for (char ch = 'A'; ch <= 'Z'; ++ch) AllowedCharsForName.Add(ch);
            AllowedCharsForName.Add('_');
            AllowedCharsForName.Add('-');
        }

        /// <summary>
        /// Returns an empty string when the name is valid, otherwise the first matching error
        /// message. The checks run in this order: "s_" prefix in any case, length above
        /// TableNameMaxLength, then each character. Examples: "S_code" fails on the prefix, "1abc"
        /// fails on the leading digit, "ab1" passes, "ab c" fails on the space, and a non-ASCII
        /// letter fails as a bad symbol.
        /// </summary>
        private static string CheckFieldNameRestrictions(string value)
        {
            InitAllowedChars();

            if (value.StartsWith("s_", StringComparison.OrdinalIgnoreCase))
                return Resources.Strings.Messages.CannotStartWithS;

            if (value.Length > StringsDatabaseHelper.TableNameMaxLength)
                return Resources.Strings.Messages.LongFieldNameError;

            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];

                if (!AllowedCharsForName.Contains(ch))
                {
                    if (ch >= '0' && ch <= '9')
                    {
                        if (i == 0)
                            return Resources.Strings.Messages.FieldNameCanNotStartWithDigitError;
                    }
                    else
                    {
                        return Resources.Strings.Messages.BadFieldNameSymbolError;
                    }
                }
            }

            return string.Empty;
        }

        public bool IsVisible
        {
            get
            {
                return Data.IsVisible;
            }
            set
            {
                if (IsVisible != value)
                {
                    Data.IsVisible = value;
                    SetModified();
                }
            }
        }

        public Guid CertificateGuid
        {
            get
            {
                return Data.CertificateGuid;
            }
            set
            {
                if (!CertificateGuid.Equals(value))
                {
                    Data.CertificateGuid = value;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// True for the three edit types that allow editing. Setting true writes
        /// ChangeFromUIAllowed and false writes ChangeFromUIDenied, so a real change also drops any
        /// grid setting.
        /// </summary>
        public bool AllowEdit
        {
            get
            {
                return Data.EditType
                        is SelroLia.DOCs.Data.ParameterEditType.ChangeFromUIAllowed or
                        SelroLia.DOCs.Data.ParameterEditType.ChangeFromGridAllowed or
                        SelroLia.DOCs.Data.ParameterEditType.ChangeFromGridDenied;
            }
            set
            {
                if (AllowEdit != value)
                {
                    Data.EditType = value
                        ? SelroLia.DOCs.Data.ParameterEditType.ChangeFromUIAllowed
                        : SelroLia.DOCs.Data.ParameterEditType.ChangeFromUIDenied;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Setting false writes ChangeFromUIAllowed, so editing from the UI stays allowed.
        /// </summary>
        [Obsolete("Use InplaceEditType instead")]
        public bool AllowChangeFromGrid
        {
            get
            {
                return Data.EditType == SelroLia.DOCs.Data.ParameterEditType.ChangeFromGridAllowed;
            }
            set
            {
                if (AllowChangeFromGrid != value)
                {
                    Data.EditType = value
                        ? SelroLia.DOCs.Data.ParameterEditType.ChangeFromGridAllowed
                        : SelroLia.DOCs.Data.ParameterEditType.ChangeFromUIAllowed;
                    SetModified();
                }
            }
        }

        public InplaceEditType InplaceEditType
        {
            get => Data.EditType.ToInplaceEditType();
            set
            {
                if (InplaceEditType == value)
                    return;

                // Allowed and Forbidden map to the grid edit types; any other value falls back to
                // ChangeFromUIAllowed.
                Data.EditType = value switch
                {
                    InplaceEditType.Allowed
                        => SelroLia.DOCs.Data.ParameterEditType.ChangeFromGridAllowed,
                    InplaceEditType.Forbidden
                        => SelroLia.DOCs.Data.ParameterEditType.ChangeFromGridDenied,
                    _ => SelroLia.DOCs.Data.ParameterEditType.ChangeFromUIAllowed
                };

                SetModified();
            }
        }

        /// <summary>
        /// Types that do not support nullability, or are always nullable, throw on any change.
        /// Data.Nullable is set before DefaultValue because the DefaultValue setter checks
        /// AllowNull. Switching nullability off sets the type default, which is accepted only once
        /// AllowNull already reads false. Switching it on sets the default to null.
        /// </summary>
        public bool AllowNull
        {
            get
            {
                return Data.Nullable;
            }
            set
            {
                if (AllowNull != value)
                {
                    if (!Type.SupportsNullable || Type.AlwaysNullable)
                        throw new NotSupportedException();

                    Data.Nullable = value;
                    DefaultValue = value ? null : Type.DefaultValue;
                    SetModified();
                }
            }
        }

        public bool AlwaysPresent
        {
            get
            {
                return Data.IsRequired;
            }
            set
            {
                if (AlwaysPresent != value)
                {
                    Data.IsRequired = value;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Strings are parsed with Type.Parse. A non-null value is rejected on a nullable parameter
        /// unless this is an extended builder. Date-time types need a DateTimeParameterOffset.
        /// Other values are converted to the type's language type with Convert.ChangeType, which
        /// throws when no conversion exists. The typed value and its string form are updated
        /// together.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return _defaultValue;
            }
            set
            {
                if (value is string str)
                    value = Type.Parse(str, null);

                if (value != null)
                {
                    if (AllowNull && !IsExtendedParameterBuilder)
                        throw new InvalidOperationException(Resources.Strings.Messages.NullableParameterDoesNotSupportDefaultValueError);

                    if (Type.IsDateTime)
                    {
                        if (!(value is DateTimeParameterOffset))
                            throw new InvalidCastException(Resources.Strings.Messages.DateTimeParameterOffsetValueExpectedError);
                    }
                    else if (value.GetType() != Type.LanguageType)
                    {
                        value = Convert.ChangeType(value, Type.LanguageType);
                    }
                }

                if (_defaultValue != value)
                {
                    _defaultValue = value;
                    Data.DefaultValue = Type.ConvertToString(value);
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Both checks run whichever way the flag changes. Example: a string parameter with
        /// MaxLength -1 throws here.
        /// </summary>
        public bool IsIndexed
        {
            get
            {
                return Data.IsIndexed;
            }
            set
            {
                if (IsIndexed != value)
                {
                    if (!Type.CanBeIndexed)
                        throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ParameterTypeCanNotBeIndexedError, Type));

                    if (Type.IsString && MaxLength == -1)
                        throw new InvalidOperationException(string.Format(Resources.Strings.Messages.StringParameterWithMaxLengthCanNotBeIndexedError, Type));

                    Data.IsIndexed = value;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// The type must support full-text search whichever way the flag changes.
        /// </summary>
        public bool IsFullTextSearchEnabled
        {
            get
            {
                return Data.IsFullTextSearchEnabled;
            }
            set
            {
                if (IsFullTextSearchEnabled != value)
                {
                    if (!Type.CanBeFullTextSearchEnabled)
                        throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ParameterTypeCanNotBeFullTextSearchEnabledError, Type));

                    Data.IsFullTextSearchEnabled = value;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Only number types accept a unit change. A null unit stores an empty GUID.
        /// </summary>
        public Unit Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                if (_unit != value)
                {
                    if (!Type.IsNumber)
                        throw new NotSupportedException(string.Format(Resources.Strings.Messages.ParameterTypeDoesNotSupportUnitsError, Type));

                    _unit = value;
                    Data.UnitGuid = _unit == null ? Guid.Empty : _unit.Guid;
                    SetModified();
                }
            }
        }

        /// <summary>
        /// True when a list is loaded or Data records a list type. Switching on restores the list
        /// stashed for the current type, or starts an empty one. Switching off stashes a copy under
        /// the current type and sets ListType to None. Either change requires a type that supports
        /// value lists.
        /// </summary>
        public bool ContainsValueList
        {
            get
            {
                return ValuesList != null || !(Data.ListType == ParameterValueListType.None);
            }
            set
            {
                if (ContainsValueList == value)
                    return;

                if (!Type.SupportsValueList)
                    throw new NotSupportedException(string.Format(Resources.Strings.Messages.ParameterTypeDoesNotSupportValueListError, Type));

                if (value)
                {
                    ValuesList = OldValueListMap.TryGetValue(Type, out var tempValueList)
                         ? new ValueList(this, tempValueList)
                         : new ValueList(this);
                    Data.ListType = ValuesList._type;
                }
                else
                {
                    // Going through ParameterValueList loads an existing parameter's list first,
                    // so its entries are what get stashed.
                    OldValueListMap[Type] = new ValueList(this, ParameterValueList);
                    ValuesList = null;
                    Data.ListType = ParameterValueListType.None;
                }

                SetModified();
            }
        }

        /// <summary>
        /// True when no list is stashed for the current type.
        /// </summary>
        public bool IsNewValueList => OldValueListMap.TryGetValue(Type, out _) != true;

        /// <summary>
        /// For an existing parameter with a list, the first read wraps that parameter's list in a
        /// builder-owned ValueList. For a new builder without a list it returns null.
        /// </summary>
        public ValueList ParameterValueList
        {
            get
            {
                if (ValuesList == null && ContainsValueList && ParameterInfo != null)
                {
                    var values = ParameterInfo.ValueList;
                    if (values != null)
                    {
                        ValuesList = new ValueList(this, values);
                    }
                }

                return ValuesList;
            }
        }

        /// <summary>
        /// For an existing parameter, the first read creates a range object: a copy of the
        /// parameter's range, or an empty one if it has none. That makes PrepareRangeInfo send it
        /// on the next save. For added builders it returns RangeInfo unchanged.
        /// </summary>
        public ParameterRangeInfo ParameterRangeInfo
        {
            get
            {
                if (RangeInfo == null && ParameterInfo != null && ParameterInfo.RangeInfo != null)
                {
                    RangeInfo = new ParameterRangeInfo(ParameterInfo.RangeInfo);
                }
                else if (RangeInfo == null && ParameterInfo != null && ParameterInfo.RangeInfo == null)
                {
                    RangeInfo = new ParameterRangeInfo();
                }
                return RangeInfo;
            }
        }

        public bool ContainsRangeInfo { get; set; }

        public string UserControl
        {
            get
            {
                return Data.UserControl;
            }
            set
            {
                if (UserControl == value)
                    return;

                // Null is stored as an empty string.
                Data.UserControl = value ?? string.Empty;
                SetModified();
            }
        }

        /// <summary>
        /// Reading this clones the working copy if none exists yet.
        /// </summary>
        public SelroLia.DOCs.Common.ObjectPropertiesState PreviousPropertiesState => Data.GetPreviousPropertiesState();

        public virtual void FixParameterState()
        {
            Data.FixParameterState();
        }

        /// <summary>
        /// Builder-owned value list. It reports the builder's parameter, type and nullability.
        /// Every change marks the builder modified, and removed entries are kept in _deletedValues
        /// so ToServerList can send them as deletions.
        /// </summary>
        public class ValueList : ParameterValueList
        {
            internal ValueList(ParameterInfoBuilder owner)
            {
                Builder = owner;
                Values = new List<ListValue>();
            }

            /// <summary>
            /// Entries come from sourceList through the base constructor; only the owner is set
            /// here.
            /// </summary>
            internal ValueList(ParameterInfoBuilder owner, ParameterValueList sourceList)
                : base(sourceList)
            {
                Builder = owner;
            }

            public override ParameterInfo ParameterInfo => Builder.ParameterInfo;

            public ParameterInfoBuilder Builder { get; private set; }

            public override ParameterType Type => Builder.Type;

            public override bool Nullable => Builder.AllowNull;

            /// <summary>
            /// The flag is a bit in _type: setting it ORs Editable in, clearing it masks Editable
            /// out. The other flags stay as they were, and the owning builder is marked modified.
            /// </summary>
            public override bool IsEditable
            {
                get
                {
                    return base.IsEditable;
                }
                set
                {
                    if (IsEditable == value)
                        return;

                    if (value)
                        _type |= ParameterValueListType.Editable;
                    else
                        _type &= ~ParameterValueListType.Editable;
                    Builder.SetModified();
                }
            }

            public override bool IsExpandable
            {
                get
                {
                    return base.IsExpandable;
                }
                set
                {
                    if (IsExpandable == value)
                        return;

                    if (value)
                        _type |= ParameterValueListType.Expandable;
                    else
                        _type &= ~ParameterValueListType.Expandable;
                    Builder.SetModified();
                }
            }

            public override bool IsEditableList
            {
                get { return base.IsEditableList; }
                set
                {
                    if (IsEditableList == value) return;
                    if (value) { _type |= ParameterValueListType.EditableList; }
                    else _type &= ~ParameterValueListType.EditableList;
                    Builder.SetModified();
                }
            }

            /// <summary>
            /// The clone belongs to the same builder.
            /// </summary>
            public override ParameterValueList Clone()
            {
                return new ValueList(Builder, this);
            }

            public override void Add(ListValue item)
            {
                ValidateAdd(item, nameof(item));
                Values.Add(item);
                Builder.SetModified();
            }

            /// <summary>
            /// Rejects null, an entry already in the list, and an entry created for another list,
            /// so each entry belongs to exactly this list.
            /// </summary>
            private void ValidateAdd(ListValue item, string argumentName)
            {
                if (item == null)
                    throw new ArgumentNullException(argumentName);

                if (Values.Contains(item))
                    throw new ArgumentException(argumentName);

                if (item.List != this)
                    throw new ArgumentException(argumentName);
            }

            /// <summary>
            /// Cleared entries move to the deleted set, so a save reports them as deletions.
            /// </summary>
            public override void Clear()
            {
                _deletedValues.AddRange(Values);
                Values.Clear();

                Builder.SetModified();
            }

            public override void Insert(int index, ListValue item)
            {
                ValidateAdd(item, nameof(item));
                Values.Insert(index, item);
                Builder.SetModified();
            }

            public override bool IsReadOnly => false;

            public override bool CanAdd => false;

            public override bool CanEdit => false;

            public override bool CanDelete => false;

            List<ListValue> _deletedValues = new List<ListValue>();

            /// <summary>
            /// Only an entry that was actually removed is recorded as deleted and marks the builder
            /// modified.
            /// </summary>
            public override bool Remove(ListValue item)
            {
                if (Values.Remove(item))
                {
                    _deletedValues.Add(item);
                    Builder.SetModified();
                    return true;
                }
                return false;
            }

            public override void RemoveAt(int index)
            {
                Remove(Values[index]);
            }

            /// <summary>
            /// Assigning null removes the entry at that index. Assigning a different entry replaces
            /// it and records the old one as deleted.
            /// </summary>
            public override ListValue this[int index]
            {
                get
                {
                    return base[index];
                }
                set
                {
                    var item = Values[index];

                    if (item == value)
                        return;

                    if (value == null)
                    {
                        Remove(item);
                        return;
                    }

                    ValidateAdd(value, "value");

                    Values[index] = value;
                    _deletedValues.Add(item);

                    Builder.SetModified();
                }
            }

            /// <summary>
            /// Copies the list-type flags before merging the entries.
            /// </summary>
            public void SetValues(ValueList list)
            {
                if (list == null)
                    throw new ArgumentNullException(nameof(list));

                _type = list._type;
                SetValues(list.Values);
            }

            /// <summary>
            /// Merges by key. Incoming entries whose key matches a live or deleted entry are copied
            /// onto that entry and keep it, which revives deleted ones. Unknown keys are cloned
            /// into this list. Null entries and entries from a list of another type are skipped.
            /// Any current entry not matched becomes deleted. Example: live [A, B], deleted [C],
            /// incoming [B', C', D] gives [B, C, clone of D] with A deleted.
            /// </summary>
            public override void SetValues(IEnumerable<ListValue> values)
            {
                // ToDictionary throws if two live or deleted entries share a key.
                var currentValues = Values.Union(_deletedValues)
                    .ToDictionary(v => v.Key);

                var newValues = new List<ListValue>();

                foreach (var value in values)
                {
                    if (value != null && value.List.Type == Type)
                    {
                        if (!currentValues.TryGetValue(value.Key, out ListValue item))
                        {
                            item = value.Clone(this);
                        }
                        else
                        {
                            value.CopyTo(item);
                            currentValues.Remove(value.Key);
                        }
                        newValues.Add(item);
                    }
                }

                _deletedValues = currentValues.Values.ToList();
                Values = newValues;

                Builder.SetModified();
            }

            /// <summary>
            /// Live entries are numbered from 0 in list order, and deleted ones are appended.
            /// Example: live [x, y] and deleted [z] give x with order 0, y with order 1, then z as
            /// a deletion.
            /// </summary>
            internal ParameterListValueCollection ToServerList()
            {
                var result = new ParameterListValueCollection();
                int order = 0;

                result.AddRange(Values.Select(v => v.ToServerValue(order++)));
                result.AddRange(_deletedValues.Select(v => v.ToDeletedServerValue()));

                return result;
            }
        }
    }
}
