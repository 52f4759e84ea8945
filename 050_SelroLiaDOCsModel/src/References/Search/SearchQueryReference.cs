/*
 * Declares the class GUIDs of the search-query reference and the reference itself, which maps each
 * stored object's class to a query, folder, filter or filters-group object. The private and common
 * folders are resolved lazily and cached. Filter lookups turn a reference into a GUID and search
 * the filters' ReferenceId parameter, while name lookups search the Caption parameter. The nested
 * Factory builds this reference and its class tree from a parameter group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Folders;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Search
{
    /// <summary>
    /// GUIDs of the four base classes; SearchQueryType's flags and SearchQueryTypes' lookups both
    /// use them.
    /// </summary>
    internal static class SearchQueryClasses
    {
        public static readonly Guid Folder = new Guid("97c45233-e5dd-4f29-b189-8ff5e82ea6ea");
        public static readonly Guid Query = new Guid("da5e0728-dc2f-4f30-b9ca-9c3f46842e9e");
        public static readonly Guid Filter = new Guid("00f8063f-7115-43f2-b154-a4b9de885998");
        public static readonly Guid FiltersGroup = new Guid("bed00d2f-ccef-44b4-a2b4-272868ff6cf3");
    }

    public class SearchQueryReference : SpecialReference<SearchQueryReferenceObject>
    {
        private SearchQueryFolderObject _privateFolder, _commonFolder;
        /// <summary>
        /// After a failed lookup this is set to Guid.Empty, so the common folder is searched for at
        /// most once per instance.
        /// </summary>
        private Guid _commonFolderGuid = new Guid("facfd5c8-eb47-484d-a90f-be5f69258877");

        public SearchQueryReference(ServerConnection connection) : base(connection, SpecialReference.SearchQueries)
        {
        }

        private SearchQueryReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        public SearchQueryFolderObject PrivateFolder
        {
            get
            {
                if (_privateFolder is null)
                {
                    // The explicit cast throws if GetPrivateFolder returns another object type. A
                    // null result is not cached, so the folder is requested again next time.
                    _privateFolder = (SearchQueryFolderObject)GetPrivateFolder();
                }
                return _privateFolder;
            }
        }

        public SearchQueryFolderObject CommonFolder
        {
            get
            {
                // Once the lookup has failed, later calls return null at once without searching.
                if (_commonFolder is null && _commonFolderGuid != Guid.Empty)
                {
                    _commonFolder = Find(_commonFolderGuid) as SearchQueryFolderObject;

                    if (_commonFolder is null)
                    {
                        _commonFolderGuid = Guid.Empty;
                    }
                }
                return _commonFolder;
            }
        }

        public new SearchQueryTypes Classes => (SearchQueryTypes)base.Classes;

        /// <summary>
        /// Checks run in the order query, folder, filter, filters group, so a class matching more
        /// than one flag gets the first type. A class object that is not a SearchQueryType gives
        /// null, and a SearchQueryType matching none of the flags throws ArgumentException.
        /// </summary>
        protected override SearchQueryReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            SearchQueryType searchQueryClass = classObject as SearchQueryType;

            if (searchQueryClass is null)
                return null;

            if (searchQueryClass.IsQuery)
                return new SearchQueryObject(this);

            if (searchQueryClass.IsFolder)
                return new SearchQueryFolderObject(this);

            if (searchQueryClass.IsFilter)
                return new ReferenceFilterObject(this);

            if (searchQueryClass.IsFiltersGroup)
                return new ReferenceFiltersGroupObject(this);

            throw new ArgumentException(String.Format(Strings.Messages.ClassNotSupportedError, GetType().Name, classObject), nameof(classObject));
        }

        /// <summary>
        /// Checks through the global ServerGateway connection, not this instance's connection.
        /// </summary>
        public static bool IsAvailable => ServerGateway.Connection.ReferenceCatalog.Find(SelroLia.DOCs.Model.Structure.SpecialReference.SearchQueries) != null;

        public List<ReferenceFilterObject> FindReferenceFilters(Guid referenceId)
        {
            // Looks up the ReferenceId parameter among the group's one-to-one parameters and
            // searches for objects holding referenceId. OfType keeps only filter objects from the
            // matches.
            ParameterInfo parameterInfo = ((GuidDomainObjectCollection<ParameterInfo>)ParameterGroup.OneToOneParameters).Find(ReferenceFilterObject.Fields.ReferenceId);
            return Find(parameterInfo, referenceId).OfType<ReferenceFilterObject>().ToList();
        }

        /// <summary>
        /// Asynchronous version of <see cref="FindReferenceFilters(Guid)"/>
        /// </summary>
        public async ValueTask<List<ReferenceFilterObject>> FindReferenceFiltersAsync(Guid referenceId, CancellationToken token = default)
        {
            ParameterInfo parameterInfo = ((GuidDomainObjectCollection<ParameterInfo>)ParameterGroup.OneToOneParameters).Find(ReferenceFilterObject.Fields.ReferenceId);
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return (await FindAsync(parameterInfo, referenceId, token).ConfigureAwait(false)).OfType<ReferenceFilterObject>().ToList();
        }

        public List<ReferenceFilterObject> FindReferenceFilters(Reference reference)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            // The value matched against ReferenceId is the reference's ParameterGroup.Guid.
            return FindReferenceFilters(reference.ParameterGroup.Guid);
        }

        public List<ReferenceFilterObject> FindReferenceFilters(ReferenceInfo reference)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            // Here the value matched against ReferenceId is the Guid of the ReferenceInfo's
            // Description.
            return FindReferenceFilters(reference.Description.Guid);
        }

        /// <summary>
        /// Searches the Caption parameter in the group's Parameters collection and returns a single
        /// match through FindOne.
        /// </summary>
        public sealed override SearchQueryReferenceObject Find(string name)
        {
            ParameterInfo parameterInfo = ((GuidDomainObjectCollection<ParameterInfo>)ParameterGroup.Parameters).Find(SearchQueryReferenceObject.Fields.Caption);
            return FindOne(parameterInfo, name);
        }

        public override ValueTask<SearchQueryReferenceObject> FindAsync(string name, CancellationToken token = default)
        {
            ParameterInfo parameterInfo = ((GuidDomainObjectCollection<ParameterInfo>)ParameterGroup.Parameters).Find(SearchQueryReferenceObject.Fields.Caption);
            return FindOneAsync(parameterInfo, name, token);
        }

        #region class Factory

        /// <summary>
        /// Lets the special-reference machinery create this reference and its SearchQueryTypes
        /// class tree for a given master group.
        /// </summary>
        internal class Factory : SpecialReferenceFactory<SearchQueryReference, SearchQueryTypes>
        {
            public Factory()
            {
            }

            public override SearchQueryReference CreateReference(ParameterGroup masterGroup)
            {
                return new SearchQueryReference(masterGroup);
            }

            public override SearchQueryTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new SearchQueryTypes(masterGroup);
            }
        }

        #endregion
    }
}
