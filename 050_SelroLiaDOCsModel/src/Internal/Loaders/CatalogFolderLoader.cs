/*
 * Restricts an object load to a single catalog folder. The folder's search filter becomes the load
 * filter. When load settings are built, the folder ids to search are added to them. A search
 * folder is first resolved to its nearest ancestor that is not a search folder. A user folder
 * contributes its own id, and also its user subfolders when loading recursively. A folder group
 * always contributes its own id plus every user subfolder id. Recursive loads run on a separate
 * copy of the loader with the recursive flag set.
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

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class CatalogFolderLoader : ObjectLoader
    {
        /// <summary>
        /// Set only by CreateRecursiveLoader. When true, the ids of a user folder's subfolders are
        /// added along with the folder's own id.
        /// </summary>
        private bool _recursive;

        public CatalogFolderLoader(RootReferenceObject @object, CatalogFolder folder)
            : base(@object, null, true)
        {
            Folder = folder;
        }

        public CatalogFolder Folder { get; }

        protected override bool IsCatalog => true;

        /// <summary>
        /// Rebuilt on every read from the folder's current search filter, so it is null whenever
        /// the folder has none.
        /// </summary>
        public override LoadSettingsFilter Filter => CreateModelFilter(Folder);

        protected override ObjectLoadSettings CreateLoadSettings(LoadSettings loadSettings, int count, int offset)
        {
            // The base settings come first and only the CatalogFolders list is overwritten
            // afterwards, so the base keeps control of count, offset and the other fields.
            var result = base.CreateLoadSettings(loadSettings, count, offset);

            FillCatalogFolders(result);

            return result;
        }

        protected override async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync(LoadSettings loadSettings, int count, int offset, CancellationToken token)
        {
            var result = await base.CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);

            FillCatalogFolders(result);

            return result;
        }

        private void FillCatalogFolders(ObjectLoadSettings result)
        {
            FillCatalogFolders(result, Folder, _recursive);
        }

        /// <summary>
        /// Replaces any existing CatalogFolders list. Example: a search folder under user folder 7,
        /// whose subfolders are 8 and 9, gives [7] when not recursive and [7, 8, 9] when recursive.
        /// A folder that ends up neither a user folder nor a group leaves the list empty.
        /// </summary>
        internal static void FillCatalogFolders(ReferenceLoadSettings result, CatalogFolder folder, bool recursive = false)
        {
            result.CatalogFolders = new List<int>();

            // Search folders are expected to always have a parent, which is why the null-forgiving
            // operator is used when climbing.
            while (folder is SearchFolder)
            {
                folder = folder.Parent!;
            }

            if (folder is UserFolder userFolder)
            {
                result.CatalogFolders.Add(folder.Id);

                if (recursive)
                {
                    result.CatalogFolders.AddRange(userFolder.GetAllSubfolders().OfType<UserFolder>().Select(f => f.Id));
                }
            }
            else if (folder is FolderGroup)
            {
                // For a group the recursive flag does not matter: the group id and all user
                // subfolder ids beneath it are always included.
                result.CatalogFolders = new List<int>(2) { folder.Id };
                result.CatalogFolders.AddRange(folder.GetAllSubfolders().OfType<UserFolder>().Select(f => f.Id));
            }
        }

        internal static LoadSettingsFilter CreateModelFilter(SelroLia.DOCs.Model.References.Catalogs.CatalogFolder catalogFolder)
        {
            var filter = catalogFolder.CreateSearchFilter();

            if (filter == null)
            {
                return null;
            }

            // The same context is used both to validate the filter and to convert it, so macro
            // references resolve against the filter's master group in both steps.
            var context = new MacroContext(filter.MasterGroup);
            filter.Validate(context);

            return filter.ToLoadSettingsFilter(context);
        }

        public override List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings)
        {
            // A new loader is used so this instance keeps its non-recursive state. A single
            // LoadNext call fetches up to maxCount objects.
            var loader = CreateRecursiveLoader();

            loader.LoadNext(loadSettings, maxCount);

            return loader.GetObjects(true);
        }

        public override async ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings, CancellationToken token = default)
        {
            var loader = CreateRecursiveLoader();

            await loader.LoadNextAsync(loadSettings, maxCount, token: token).ConfigureAwait(false);

            return loader.GetObjects(true);
        }

        private CatalogFolderLoader CreateRecursiveLoader()
        {
            // The object and folder are shared with the new loader. The flag can be set here
            // because the field is not readonly.
            var loader = new CatalogFolderLoader((RootReferenceObject)Object, Folder)
            {
                _recursive = true
            };
            return loader;
        }
    }
}
