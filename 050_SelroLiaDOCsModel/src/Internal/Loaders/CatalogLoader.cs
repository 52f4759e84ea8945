/*
 * Loads the objects of a catalog restricted to a list of folders and an optional extra filter. The
 * filter sent to the server is an AND of the extra filter and each folder's search filter, all
 * validated against one shared macro context. Folder ids are collected per folder: search folders
 * resolve to their nearest non-search ancestor, user folders add their subfolders only when
 * recursive, and groups always add theirs. The id list is then deduplicated. Recursive loads run
 * on a copy created by the private constructor, and the nested converter resets links on every
 * object it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Catalogs;
using static SelroLia.DOCs.Model.References.Reference;
using SelroLia.DOCs.Model.Search;
using Filter = SelroLia.DOCs.Model.Search.Filter;
using LogicalOperator = SelroLia.DOCs.Model.Search.LogicalOperator;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class CatalogLoader : ObjectLoader
    {
        private readonly bool _recursive;
        private readonly List<CatalogFolder> _folders;
        private readonly Filter? _filter;
        /// <summary>
        /// When no context is given, a context over the reference's parameter group is used. It is
        /// reused for both Validate and ToLoadSettingsFilter.
        /// </summary>
        private readonly MacroContext _filterContext;
        private readonly Catalog _catalog;

        public CatalogLoader(Catalog catalog, List<CatalogFolder> folders, Filter? filter = null, MacroContext? filterContext = null)
            : base(catalog.Manager.Reference.CreateRootReferenceObject(), null, true)
        {
            _catalog = catalog;
            _folders = folders;
            _filter = filter;
            _filterContext = filterContext ?? new MacroContext(catalog.Manager.Reference.ParameterGroup);
        }

        /// <summary>
        /// Copy used only for recursive loads. It shares the folder list, filter and context with
        /// the source instead of copying them, and differs only in having _recursive set.
        /// </summary>
        private CatalogLoader(CatalogLoader source)
            : base(source.Object, null, true)
        {
            _catalog = source._catalog;
            _folders = source._folders;
            _filter = source._filter;
            _filterContext = source._filterContext;
            _recursive = true;
        }

        protected override bool IsCatalog => true;
        protected override bool IsSystemCatalog => _catalog.IsSystem;

        public override LoadSettingsFilter? Filter
        {
            get
            {
                // Capacity is one slot per folder plus one for the extra filter. Folders without a
                // search filter simply leave unused capacity.
                List<Filter> filters = new List<Filter>(_folders.Count + (_filter != null ? 1 : 0));

                if (_filter != null)
                {
                    filters.Add(_filter);
                }

                foreach (var folder in _folders)
                {
                    var subfilter = folder.CreateSearchFilter();

                    if (subfilter != null)
                    {
                        filters.Add(subfilter);
                    }
                }

                // Every part is validated before merging. The merged filter is disposed once
                // converted, and if Merge yields null the property returns null.
                filters.ForEach(x => x.Validate(_filterContext));
                using var result = SelroLia.DOCs.Model.Search.Filter.Merge(filters, LogicalOperator.And);
                return result?.ToLoadSettingsFilter(_filterContext);
            }
        }

        protected override ObjectLoadSettings CreateLoadSettings(LoadSettings loadSettings, int count, int offset)
        {
            var result = base.CreateLoadSettings(loadSettings, count, offset);

            result.CatalogFolders = new List<int>();

            // Example: folders [search folder under user folder 3, group 1 with user subfolders 3
            // and 4] give [3, 1, 3, 4] before deduplication.
            foreach (var folder in _folders)
            {
                var value = folder;

                while (value is SearchFolder)
                {
                    value = value.Parent!;
                }

                if (value is UserFolder userFolder)
                {
                    result.CatalogFolders.Add(value.Id);

                    if (_recursive)
                    {
                        result.CatalogFolders.AddRange(userFolder.GetAllSubfolders().OfType<UserFolder>().Select(f => f.Id));
                    }
                }
                else if (value is FolderGroup)
                {
                    result.CatalogFolders.Add(value.Id);
                    result.CatalogFolders.AddRange(value.GetAllSubfolders().OfType<UserFolder>().Select(f => f.Id));
                }
            }

            // Overlapping folders produce repeated ids, so the list is deduplicated when it has
            // more than one entry. The example above becomes [3, 1, 4] with first-seen order kept.
            if (result.CatalogFolders != null && result.CatalogFolders.Count > 1)
            {
                result.CatalogFolders = result.CatalogFolders.Distinct().ToList();
            }

            return result;
        }

        /// <summary>
        /// Mirrors CreateLoadSettings after the awaited base call. Any change to the folder rules
        /// has to be made in both methods to keep sync and async loads consistent.
        /// </summary>
        protected override async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync(LoadSettings loadSettings, int count, int offset, CancellationToken token)
        {
            var result = await base.CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);

            result.CatalogFolders = new List<int>();

            foreach (var folder in _folders)
            {
                var value = folder;

                while (value is SearchFolder)
                {
                    value = value.Parent!;
                }

                if (value is UserFolder userFolder)
                {
                    result.CatalogFolders.Add(value.Id);

                    if (_recursive)
                    {
                        result.CatalogFolders.AddRange(userFolder.GetAllSubfolders().OfType<UserFolder>().Select(f => f.Id));
                    }
                }
                else if (value is FolderGroup)
                {
                    result.CatalogFolders.Add(value.Id);
                    result.CatalogFolders.AddRange(value.GetAllSubfolders().OfType<UserFolder>().Select(f => f.Id));
                }
            }

            if (result.CatalogFolders != null && result.CatalogFolders.Count > 1)
            {
                result.CatalogFolders = result.CatalogFolders.Distinct().ToList();
            }

            return result;
        }

        protected override ObjectConverter CreateConverter(LoadSettings loadSettings, CancellationToken token = default)
        {
            return new Converter(Object, loadSettings, token);
        }

        public override List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings)
        {
            // The copy carries _recursive = true, so user folders also contribute their
            // subfolders. A single LoadNext call fetches up to maxCount objects.
            var loader = new CatalogLoader(this);

            loader.LoadNext(loadSettings, maxCount);

            return loader.GetObjects(true);
        }

        public override async ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings, CancellationToken token = default)
        {
            var loader = new CatalogLoader(this);

            await loader.LoadNextAsync(loadSettings, maxCount, token: token).ConfigureAwait(false);

            return loader.GetObjects(true);
        }

        private class Converter : ObjectConverter
        {
            public Converter(ReferenceObject parentObject, LoadSettings loadSettings, CancellationToken token)
                : base(parentObject, loadSettings, token)
            {
            }

            /// <summary>
            /// Objects the base returns as null are passed through unchanged. Only non-null objects
            /// have their links reset.
            /// </summary>
            protected override ReferenceObject? CreateObjectCore(ObjectsMapping table, int row, ReferenceObject parentObject, LoadSettings loadSettings)
            {
                var referenceObject = base.CreateObjectCore(table, row, parentObject, loadSettings);

                referenceObject?.ResetLinks();

                return referenceObject;
            }
        }
    }
}
