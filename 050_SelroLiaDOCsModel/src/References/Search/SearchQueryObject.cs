/*
 * A saved search query whose condition filter, result columns and sort settings are kept as
 * serialized text in three string parameters. Filter and ResultParameters deserialize lazily into
 * cached fields, and their setters write new text and replace the cache. MainReference is derived
 * from the current Filter, while SortSettings is only exposed as raw text.
 */
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Search
{
    public class SearchQueryObject : SearchQueryReferenceObject
    {
        private Filter _filter;
        private ReferencePathCollection _resultParameters;

        internal SearchQueryObject(SearchQueryReference reference) : base(reference)
        {
        }

        internal StringParameter ResultSettings => (StringParameter)this[Fields.ResultSettings];
        internal StringParameter SortSettings => (StringParameter)this[Fields.SortSettings];
        internal StringParameter SearchSettings => (StringParameter)this[Fields.SearchSettings];

        public ReferencePathCollection ResultParameters
        {
            get
            {
                if (_resultParameters == null)
                {
                    // Empty ResultSettings leaves the result null without attempting
                    // deserialization. Only InvalidOperationException is swallowed, so any other
                    // exception reaches the caller. A null result is not cached, so the next get
                    // tries again.
                    if (!string.IsNullOrEmpty(ResultSettings.Value))
                    {
                        try
                        {
                            _resultParameters = XmlSerializerManager.Deserialize<ReferencePathCollection>(ResultSettings.Value, Reference.Connection, true);
                        }
                        catch (System.InvalidOperationException)
                        {
                            // ignored.
                        }
                    }
                }
                return _resultParameters;
            }
            set
            {
                ReferencePathCollection referencePathCollection = null;

                if (value != null)
                {
                    referencePathCollection = value.Clone();
                }

                // The stored text is serialized from value itself, while the cache receives its
                // clone.
                ResultSettings.Value = XmlSerializerManager.Serialize(value, Reference.Connection, true, true);
                _resultParameters = referencePathCollection;
            }
        }

        public Filter Filter
        {
            get
            {
                if (_filter == null)
                {
                    // The result of Filter.Deserialize is cached; if it is null, later gets call
                    // Deserialize again.
                    _filter = Filter.Deserialize(SearchSettings.Value, Reference.Connection);
                }
                return _filter;
            }
            set
            {
                Filter filter = null;

                if (value != null)
                {
                    // Validation runs against a macro context for the filter's MasterGroup before
                    // anything is stored, so if Validate throws, SearchSettings and the cache keep
                    // their old values.
                    value.Validate(new Model.Macros.MacroContext(value.MasterGroup));

                    filter = value.Clone();
                    filter.SerializationMode = ObjectSerializationMode.Guid;
                }
                // Assigning null sets SearchSettings to null and clears the cache.
                SearchSettings.Value = filter?.Serialize();
                _filter = filter;
            }
        }

        /// <summary>
        /// Null when no filter is stored or when the filter has no main reference.
        /// </summary>
        public ReferenceInfo MainReference => Filter?.MainReference;
        internal static class Fields
        {
            public static readonly System.Guid ResultSettings = new System.Guid("8a305a15-395f-494e-b8ba-2dc812da436f");
            public static readonly System.Guid SortSettings = new System.Guid("ae3c8995-0cf8-4fd2-a912-4d00de40e838");
            public static readonly System.Guid SearchSettings = new System.Guid("e825d6f8-ce47-476d-891c-06bb80932245");
        }
    }
}
