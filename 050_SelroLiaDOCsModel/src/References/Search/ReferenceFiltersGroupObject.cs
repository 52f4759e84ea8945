/*
 * Stores a collection of filter data as XML in one string parameter and exposes it as a lazily
 * deserialized, cached FilterDataCollection. A deserialization failure is written to the log and
 * yields null, and the setter serializes the given value and caches that same instance.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References.Search
{
    public class ReferenceFiltersGroupObject : SearchQueryReferenceObject
    {
        private FilterDataCollection _filtersGroup;

        internal ReferenceFiltersGroupObject(SearchQueryReference reference) : base(reference)
        {
        }

        internal StringParameter FiltersGroupData => (StringParameter)this[Fields.FiltersGroupData];

        public FilterDataCollection FiltersGroup
        {
            get
            {
                if (_filtersGroup == null)
                {
                    try
                    {
                        _filtersGroup = XmlSerializerManager.Deserialize<FilterDataCollection>(FiltersGroupData.Value, Reference.Connection, true);
                    }
                    catch (System.Exception exception)
                    {
                        // The error is logged rather than thrown, and the cache stays null, so
                        // every later get attempts deserialization again.
                        LogWriterLight.Instance.WriteToLogFile(ExceptionHelper.ToStringCustom(exception));
                        _filtersGroup = null;
                    }
                }

                return _filtersGroup;
            }

            set
            {
                FiltersGroupData.Value = XmlSerializerManager.Serialize(value, Reference.Connection, true, true);
                // The instance passed in is cached as is, unlike ReferenceFilterObject, which
                // caches a clone.
                _filtersGroup = value;
            }
        }

        internal static class Fields
        {
            public static readonly System.Guid FiltersGroupData = new System.Guid("3ec674a7-99ba-4164-9f90-6f3ec4626256");
        }
    }
}
