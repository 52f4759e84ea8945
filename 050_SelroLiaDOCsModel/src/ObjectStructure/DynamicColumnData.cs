/*
 * Column data whose cells come from four serialized object paths (source, header, value and
 * value-to-string) and an optional serialized filter. The string properties are the stored form:
 * writing one under _locker clears _isCacheActual, and reading any Path property calls
 * RefreshCache, which rebuilds all four deserialized paths when a string or the owner's parameter
 * group has changed. The paths resolve in a chain: source from the owner's group, header and value
 * from the source's output group, and value-to-string from the value's output group. Setting a
 * Path property serializes the object back into its string.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public sealed class DynamicColumnData : BasePathColumnData
    {
        public DynamicColumnData() : this(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, false, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Null arguments become empty strings, so newly constructed data holds no null strings;
        /// summaryType is -1 when omitted, as in the parameterless constructor.
        /// </summary>
        public DynamicColumnData(string sourcePath, string headerPath, string valuePath, string filter, string displayMask, bool createObjectsOnEdit, string valueSplitter, string valueToString, int summaryType = -1)
        {
            Source = sourcePath ?? string.Empty;
            Header = headerPath ?? string.Empty;
            Value = valuePath ?? string.Empty;
            ValueToString = valueToString ?? string.Empty;
            Filter = filter ?? string.Empty;

            DisplayMask = displayMask ?? string.Empty;

            CreateObjectsOnEdit = createObjectsOnEdit;

            SummaryType = summaryType;

            ValueSplitter = valueSplitter ?? string.Empty;
        }

        /// <summary>
        /// Copies all nine settings but none of the cached paths, so the copy deserializes its own
        /// paths on first access.
        /// </summary>
        public DynamicColumnData(DynamicColumnData source) : this(source.Source, source.Header, source.Value, source.Filter, source.DisplayMask, source.CreateObjectsOnEdit, source.ValueSplitter, source.ValueToString, source.SummaryType)
        {
        }

        #region Fields.

        private string _source;
        private string _filter;
        private string _header;
        private string _value;
        private string _valueToString;

        #region Cache.

        /// <summary>
        /// False until the first RefreshCache completes and again after any string setter runs;
        /// RefreshCache also clears it when a snapshot below differs.
        /// </summary>
        private bool _isCacheActual;
        /// <summary>
        /// The Guid of Owner.ParameterGroup at the time the paths were built, so moving the column
        /// to another group forces a rebuild.
        /// </summary>
        private Guid? _cachedOwnerGroup;

        private string _sourceCached;
        private string _filterCached;
        private string _headerCached;
        private string _valueCached;
        private string _valueToStringCached;

        private object _sourcePath;
        private object _valuePath;
        private object _valueToStringPath;
        private object _headerPath;

        #endregion

        #endregion

        #region Properties.

        private readonly object _locker = new object();

        public string Source
        {
            get
            {
                lock (_locker)
                    return _source;
            }
            set
            {
                lock (_locker)
                {
                    _source = value;
                    _isCacheActual = false;
                }
            }
        }
        public string Filter
        {
            get
            {
                lock (_locker)
                    return _filter;
            }
            set
            {
                lock (_locker)
                {
                    _filter = value;
                    _isCacheActual = false;
                }
            }
        }
        public string Header
        {
            get
            {
                lock (_locker)
                    return _header;
            }
            set
            {
                lock (_locker)
                {
                    _header = value;
                    _isCacheActual = false;
                }
            }
        }
        public string Value
        {
            get
            {
                lock (_locker)
                    return _value;
            }
            set
            {
                lock (_locker)
                {
                    _value = value;
                    _isCacheActual = false;
                }
            }
        }
        public string ValueToString
        {
            get
            {
                return _valueToString;
            }
            set
            {
                lock (_locker)
                {
                    _valueToString = value;
                    _isCacheActual = false;
                }
            }
        }
        public string DisplayMask { get; set; }
        public string ValueSplitter { get; set; }
        public bool CreateObjectsOnEdit { get; set; }
        public int SummaryType { get; set; }
        public override ColumnDataType Type => ColumnDataType.Dynamic;

        /// <summary>
        /// DisplayMask, ValueSplitter, CreateObjectsOnEdit and SummaryType are not checked, so data
        /// that holds only a mask still counts as empty.
        /// </summary>
        public override bool IsEmpty => Source.IsNullOrEmpty() && Filter.IsNullOrEmpty() && Header.IsNullOrEmpty()
                                        && Value.IsNullOrEmpty() && ValueToString.IsNullOrEmpty();

        #endregion

        #region ObjectPath-properties.

        public object SourcePath
        {
            get
            {
                RefreshCache();
                return _sourcePath;
            }
            set
            {
                // Serialize produces the string form and the Source setter invalidates the cache,
                // so the next getter call deserializes the path again instead of returning the
                // assigned object.
                Source = Serialize(value);
            }
        }

        public object ValuePath
        {
            get
            {
                RefreshCache();
                return _valuePath;
            }
            set
            {
                Value = Serialize(value);
            }
        }

        public object ValueToStringPath
        {
            get
            {
                RefreshCache();
                return _valueToStringPath;
            }
            set
            {
                ValueToString = Serialize(value);
            }
        }

        public object HeaderPath
        {
            get
            {
                RefreshCache();
                return _headerPath;
            }
            set
            {
                Header = Serialize(value);
            }
        }

        #endregion

        public override object Clone()
        {
            return new DynamicColumnData(this);
        }

        private void RefreshCache()
        {
            lock (_locker)
            {
                // Each comparison is ANDed into the flag, so one changed string or a different
                // owner group leaves it false; a flag already cleared by a setter stays false.
                _isCacheActual &= _sourceCached == _source;
                _isCacheActual &= _filterCached == _filter;
                _isCacheActual &= _headerCached == _header;
                _isCacheActual &= _valueCached == _value;
                _isCacheActual &= _valueToStringCached == _valueToString;
                _isCacheActual &= _cachedOwnerGroup == Owner.ParameterGroup?.Guid;
                if (_isCacheActual) return;

                Filter filter = null;
                // An empty Filter leaves filter null, so the source path is deserialized without
                // one. Filter and the other properties read here re-enter _locker, which Monitor
                // allows on the same thread.
                if (Filter.IsNotNullOrEmpty())
                {
                    filter = Search.Filter.Deserialize(Filter, Owner.Owner.Connection);
                }
                _sourcePath = Deserialize(Source, Owner.ParameterGroup, true, null, filter);

                // Header and value are resolved against the group that GetOutputGroup returns for
                // the source path, so the source must be deserialized first.
                var group = GetOutputGroup(_sourcePath);
                _headerPath = Deserialize(Header, group, true);
                _valuePath = Deserialize(Value, group, true);

                // Example: if the source path's output group is A and the value path, resolved
                // from A, has output group B, then ValueToString is resolved against B.
                ParameterGroup valueToStringGroup = GetOutputGroup(_valuePath);
                _valueToStringPath = Deserialize(ValueToString, valueToStringGroup, true);

                // The snapshot is written only after every Deserialize call has returned, so an
                // exception leaves the flag false and the next access retries.
                _sourceCached = _source;
                _filterCached = _filter;
                _headerCached = _header;
                _valueCached = _value;
                _valueToStringCached = _valueToString;
                _cachedOwnerGroup = Owner.ParameterGroup?.Guid;
                _isCacheActual = true;
            }
        }
    }
}
