/*
 * Stores a column's parameter and its link aggregator, access-getter and value-setter settings as
 * strings, and exposes each as a path object resolved lazily from its string against the owner's
 * parameter group. Writing a path property serializes the value back into its string, and writing
 * a string marks the resolved values stale. Every path read goes through RefreshCache, which
 * rebuilds all resolved values together once a string or the owner group has changed. A Parameter
 * holding a SystemParameterType name denotes a system parameter, and GetParameterPath builds and
 * caches one path per requested group for it.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common.Extensions;

using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public sealed class ParameterColumnData : BasePathColumnData
    {
        public ParameterColumnData() : this(string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty)
        {
        }

        public ParameterColumnData(string value, string displayMask, string linkAggregator, bool isManualSetter, string canSetGetter, string valueSetter)
        {
            Parameter = value;
            DisplayMask = displayMask;
            LinkAggregator = linkAggregator;
            IsManualSetter = isManualSetter;
            CanSetGetter = canSetGetter;
            ValueSetter = valueSetter;
        }

        public ParameterColumnData(ParameterColumnData source) : this(source.Parameter, source.DisplayMask, source.LinkAggregator, source.IsManualSetter, source.CanSetGetter, source.ValueSetter)
        {
        }

        #region Properties.

        /// <summary>
        /// Guards the four source strings and all cached values. Monitor locks are reentrant, so
        /// the path setters can call the string setters while holding it.
        /// </summary>
        private readonly object _locker = new object();

        public bool IsManualSetter { get; set; }

        /// <summary>
        /// Сопутствующие данные для запрещения изменения прав доступа к параметру для объектов структуры.
        /// </summary>
        public string CanSetGetter
        {
            get
            {
                lock (_locker)
                    return _canSetGetter;
            }
            // Like the other source-string setters, this only marks the resolved paths stale; they
            // are rebuilt on the next read of any path property.
            set
            {
                lock (_locker)
                {
                    _canSetGetter = value;
                    _isCacheActual = false;
                }
            }
        }


        /// <summary>
        /// Сопутствующие данные для установки значения параметра объектов структуры.
        /// </summary>
        public string ValueSetter
        {
            get
            {
                lock (_locker)
                    return _valueSetter;
            }
            set
            {
                lock (_locker)
                {
                    _valueSetter = value;
                    _isCacheActual = false;
                }
            }
        }

        public string LinkAggregator
        {
            get
            {
                lock (_locker)
                    return _linkAggregator;
            }
            set
            {
                lock (_locker)
                {
                    _linkAggregator = value;
                    _isCacheActual = false;
                }
            }
        }

        public string Parameter
        {
            get
            {
                lock (_locker)
                    return _parameter;
            }
            set
            {
                lock (_locker)
                {
                    _parameter = value;
                    _isCacheActual = false;
                }
            }
        }
        /// <summary>
        /// Not lock-guarded and not part of the cache, because it does not affect any resolved
        /// path.
        /// </summary>
        public string DisplayMask { get; set; }
        public override ColumnDataType Type => ColumnDataType.Parameter;

        #endregion

        /// <summary>
        /// A system parameter counts as non-empty because it is stored by name in Parameter.
        /// </summary>
        public override bool IsEmpty => string.IsNullOrEmpty(Parameter);

        #region Fields.

        #region Cache.

        /// <summary>
        /// Set true after a rebuild and cleared by any string setter; RefreshCache also compares it
        /// against the snapshot fields.
        /// </summary>
        private bool _isCacheActual;
        private string _cachedlinkAggregator;

        private string _cachedParameter;
        private Guid? _cachedOwnerGroup;

        /// <summary>
        /// Paths to system parameters keyed by group Guid. It is created on first use and cleared
        /// whenever the resolved values are rebuilt.
        /// </summary>
        private Dictionary<Guid, object> _systemPathCache;

        #endregion

        private string _parameter;
        #endregion

        public object ValueSetterPath
        {
            get
            {
                RefreshCache();
                return _valueSetterPath;
            }
            // Null clears the string. If serialization returns null, the previous string is kept.
            set
            {
                if (value == null)
                {
                    ValueSetter = null;
                    return;
                }

                ValueSetter = Serialize(value) ?? ValueSetter;
            }
        }

        public object CanSetGetterPath
        {
            get
            {
                RefreshCache();
                return _canSetGetterPath;
            }
            set
            {
                if (value == null)
                {
                    CanSetGetter = null;
                    return;
                }

                CanSetGetter = Serialize(value) ?? CanSetGetter;
            }
        }

        private string _linkAggregator;
        private object _linkAggregationPath;
        private string _canSetGetter;
        private string _valueSetter;

        public object LinkAggregationPath
        {
            get
            {
                RefreshCache();
                return _linkAggregationPath;
            }
            set
            {
                lock (_locker)
                {
                    if (value == null)
                    {
                        LinkAggregator = null;
                        return;
                    }

                    LinkAggregator = Serialize(value) ?? LinkAggregator;
                }
            }
        }

        #region ObjectPath-properties.

        public object ParameterPath
        {
            get
            {
                RefreshCache();
                return _parameterPath;
            }
            set
            {
                lock (_locker)
                {
                    if (value == null)
                    {
                        Parameter = null;
                        return;
                    }

                    // System parameters are not serialized; they are stored as their enum name
                    // through the SystemParameter setter.
                    if (value is SystemParameterType)
                    {
                        var systemParameter = (SystemParameterType)value;
                        SystemParameter = systemParameter;
                        return;
                    }

                    Parameter = Serialize(value) ?? Parameter;
                }
            }
        }

        public SystemParameterType SystemParameter
        {
            get
            {
                RefreshCache();

                return _systemParameterType;
            }
            set
            {
                lock (_locker)
                {
                    // Stores the name so that RefreshCache can parse it back. For example,
                    // NotSystem is stored as "NotSystem", parses back to NotSystem, and is then
                    // resolved as an ordinary path.
                    Parameter = value.ToString();
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the resolved ParameterPath when it already has type T and belongs to this group.
        /// Otherwise, a system parameter gets a per-group path, optionally passed through
        /// _convertFunc. In every other case, or when the result is not a T, the method returns
        /// null.
        /// </summary>
        public T GetParameterPath<T>(ParameterGroup group) where T : class
        {
            if (ParameterPath is T && GetMasterGroup(ParameterPath) == group)
                return (T)ParameterPath;

            if (SystemParameter != SelroLia.DOCs.Model.Structure.SystemParameterType.NotSystem)
            {
                lock (_locker)
                {
                    _systemPathCache ??= new Dictionary<Guid, object>();

                    // Drops entries built for an older Parameter if a setter has marked the cache
                    // stale since the last refresh.
                    if (!_isCacheActual)
                        _systemPathCache.Clear();

                    return _systemPathCache.GetOrAdd(group.Guid, () =>
                    {
                        // A group that lacks this system parameter produces null for its entry.
                        var parameterInfo = group.SystemParameters.Find(SystemParameter);
                        if (parameterInfo == null)
                            return null;

                        var pathToReferenceGroup = ReferencePath.CreateToReferenceGroup(parameterInfo);
                        return _convertFunc == null ? pathToReferenceGroup : _convertFunc(pathToReferenceGroup);

                    }) as T;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds every resolved value under one lock, so all of them come from the same set of
        /// source strings.
        /// </summary>
        private void RefreshCache()
        {
            lock (_locker)
            {
                // Using &= keeps the flag false once any setter has cleared it. It also catches a
                // changed owner group, which no setter here reports.
                _isCacheActual &= _cachedParameter == Parameter;
                _isCacheActual &= _cachedlinkAggregator == LinkAggregator;
                _isCacheActual &= _cachedOwnerGroup == Owner.ParameterGroup?.Guid;
                _isCacheActual &= _cachedCanSetGetter == CanSetGetter;
                _isCacheActual &= _cachedValueSetter == ValueSetter;
                if (_isCacheActual) return;

                _systemPathCache?.Clear();

                // Any string that is not an enum name, including null, falls back to NotSystem.
                if (!Enum.TryParse(Parameter, out _systemParameterType))
                {
                    _systemParameterType = SelroLia.DOCs.Model.Structure.SystemParameterType.NotSystem;
                }

                // The third argument is true only for ordinary paths. If the factory is used, it
                // builds a one-step path from the owner group to the system parameter, and it
                // returns null for ordinary parameters.
                _parameterPath = Deserialize(Parameter, Owner.ParameterGroup, _systemParameterType == SelroLia.DOCs.Model.Structure.SystemParameterType.NotSystem, () =>
                {
                    if (_systemParameterType != SelroLia.DOCs.Model.Structure.SystemParameterType.NotSystem)
                    {
                        var pi = Owner.ParameterGroup.SystemParameters.Find(_systemParameterType);
                        var path = new ReferencePath(Owner.ParameterGroup);
                        path.AddParameter(pi);
                        return path;
                    }

                    return null;
                });
                _linkAggregationPath = Deserialize(LinkAggregator, Owner.ParameterGroup, true);


                _canSetGetterPath = Deserialize(CanSetGetter, Owner.ParameterGroup, true);
                _valueSetterPath = Deserialize(ValueSetter, Owner.ParameterGroup, true);

                // The snapshot is taken after rebuilding, so the next call compares against the
                // values the paths were built from.
                _isCacheActual = true;

                _cachedParameter = Parameter;
                _cachedlinkAggregator = LinkAggregator;
                _cachedOwnerGroup = Owner.ParameterGroup?.Guid;
                _cachedCanSetGetter = CanSetGetter;
                _cachedValueSetter = ValueSetter;
            }
        }

        #region ColumnDatas Members

        /// <summary>
        /// Copies only the six stored settings, so the clone resolves its paths afresh against its
        /// own owner.
        /// </summary>
        public override object Clone()
        {
            return new ParameterColumnData(this);
        }

        #endregion

        private string _cachedCanSetGetter;

        private object _parameterPath;
        private object _canSetGetterPath;
        private object _valueSetterPath;

        private SystemParameterType _systemParameterType;
        private string _cachedValueSetter;

        public override string ToString()
        {
            // Reading ParameterPath triggers RefreshCache. If no path resolves, the default object
            // text is returned.
            return ParameterPath?.ToString() ?? base.ToString();
        }
    }
}
