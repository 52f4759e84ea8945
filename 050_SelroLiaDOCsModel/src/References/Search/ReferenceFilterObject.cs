/*
 * Holds a saved search filter for one reference: the filter is kept as XML text in FilterData, and
 * the target reference as a GUID in FilterReferenceId. Both are resolved on first access and
 * cached in fields. The Filter getter falls back to an empty Filter for FilterReference when
 * deserialization fails, and the setter stores a clone in GUID serialization mode. IsRightGroup
 * matches a parameter group by reading the opening Filter tag of the stored XML, without full
 * deserialization. OnReloadParameters clears both caches so they are rebuilt from the reloaded
 * parameter values.
 */
using System;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Search
{
    public class ReferenceFilterObject : SearchQueryReferenceObject
    {
        /// <summary>
        /// Cached deserialized filter; null means it is not loaded yet or was cleared by a reload.
        /// </summary>
        private Filter _filter;
        private ReferenceInfo _filterReference;

        internal ReferenceFilterObject(SearchQueryReference reference) : base(reference)
        {
        }

        internal StringParameter FilterData => (StringParameter)this[Fields.FilterData];
        internal GuidParameter FilterReferenceId => (GuidParameter)this[Fields.ReferenceId];
        public BooleanParameter ShowButton => (BooleanParameter)this[Fields.ShowButton];
        public IconParameter ButtonIcon => (IconParameter)this[Fields.ButtonIcon];
        public StringParameter ButtonText => (StringParameter)this[Fields.ButtonText];
        public StringParameter ButtonHint => (StringParameter)this[Fields.ButtonHint];

        public Filter Filter
        {
            get
            {
                if (_filter == null)
                {
                    try
                    {
                        // Any exception from deserialization is caught, including one caused by
                        // empty or malformed FilterData.
                        _filter = XmlSerializerManager.Deserialize<Filter>(FilterData.Value, Reference.Connection, true);
                    }
                    catch
                    {
                        // If no reference can be resolved, _filter stays null and the next get
                        // tries to deserialize again.
                        ReferenceInfo filterReference = FilterReference;
                        if (filterReference != null)
                            _filter = new Filter(filterReference);
                    }
                }
                return _filter;
            }
            set
            {
                Filter filter = null;
                // A null value, or one that fails IsValid, becomes null before serialization, so
                // the stored text and the cache reflect no filter.
                if ((value != null) && value.IsValid(null))
                {
                    // The clone, not the caller's instance, gets Guid serialization mode and
                    // becomes the cached filter.
                    filter = value.Clone();
                    filter.SerializationMode = ObjectSerializationMode.Guid;
                }
                FilterData.Value = XmlSerializerManager.Serialize(filter, Reference.Connection, true, true);
                _filter = filter;
            }
        }

        /// <summary>
        /// An object counts as public exactly when it is not inside the private folder.
        /// </summary>
        public bool IsPublic => !IsInPrivateFolder;
        
        public ReferenceInfo FilterReference
        {
            get
            {
                // The catalog is searched only for a non-empty id. A failed Find leaves the cache
                // null, so later calls search again.
                if (_filterReference is null && !FilterReferenceId.IsEmpty)
                {
                    _filterReference = Reference.Connection.ReferenceCatalog.Find(FilterReferenceId.Value);
                }

                return _filterReference;
            }

            set
            {
                // Null is rejected, and the reference's Guid is written to the parameter so that
                // the stored id and the cache agree.
                _filterReference = value ?? throw new ArgumentNullException(nameof(value));
                FilterReferenceId.Value = _filterReference.Guid;
            }
        }

        /// <summary>
        /// Определяется, нужно ли брать фильтр данной папки для заданной группы родительских параметров.
        /// </summary>
        /// <param name="masterGroup">Группа родительских параметров.</param>
        /// <returns>true - если фильтр нужно брать; false - в противном случае.</returns>
        public bool IsRightGroup(ParameterGroup masterGroup)
        {
            // Decides in stages: no group or no stored data gives false; a cached filter with the
            // same MasterGroup gives true; a group from a different reference gives false.
            // Otherwise the opening Filter tag is inspected. For a reference's root group, the tag
            // must lack a MasterGroup attribute; for any other group it must contain
            // MasterGroup="guid". For example, a tag with MasterGroup="g1" matches only the group
            // whose Guid is g1.
            string value = FilterData.Value;

            if ((masterGroup == null) || string.IsNullOrEmpty(value))
                return false;

            if (_filter != null && masterGroup == _filter.MasterGroup)
                return true;

            if (masterGroup.ReferenceGroup.ReferenceInfo != FilterReference)
                return false;

            int index = value.IndexOf("<Filter");
            if (index < 0)
                return false;

            int tagEnd = value.IndexOf(">", index + 1);
            if (tagEnd < 0)
                return false;

            // The substring runs from "<Filter" up to, but not including, the first ">" after it,
            // so only attributes of the opening tag are examined.
            string tag = value.Substring(index, tagEnd - index);

            if (masterGroup.ReferenceGroup == masterGroup)
                return !tag.Contains("MasterGroup");

            return tag.Contains("MasterGroup=\"" + masterGroup.Guid + "\"");
        }

        /// <summary>
        /// Re-serializes the current Filter, loading it first if needed, so that edits made to the
        /// cached object are written back. Unlike the setter, it does no validation or cloning.
        /// </summary>
        public void SaveFilter()
        {
            FilterData.Value = XmlSerializerManager.Serialize(Filter, Reference.Connection, true, true);
        }

        protected override void OnReloadParameters()
        {
            // Both caches are cleared before the base reload, so the next access reads the new
            // parameter values.
            _filter = null;
            _filterReference = null;
            base.OnReloadParameters();
        }

        /// <summary>
        /// GUIDs that identify this object's parameters; SearchQueryReference uses ReferenceId to
        /// search for filters by target reference.
        /// </summary>
        internal static class Fields
        {
            public static readonly Guid ReferenceId = new Guid("a8f0c2a2-e3d5-4492-8979-0dc55f9815c4");
            public static readonly Guid FilterData = new Guid("d62c4011-26a7-4230-a1aa-1d43dc4d3d33");
            public static readonly Guid ShowButton = new Guid("f3716ce0-d3f3-4d92-a65c-e4476be15940");
            public static readonly Guid ButtonIcon = new Guid("13ff8180-387c-4f2e-94ad-600791c5cf1e");
            public static readonly Guid ButtonText = new Guid("656599bf-9796-4d4b-a173-00122081b58b");
            public static readonly Guid ButtonHint = new Guid("013c20fe-715d-4e4b-a304-802f98821977");
        }
    }
}
