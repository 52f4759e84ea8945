/*
 * Builds a catalog of folders that mirrors the class inheritance tree and gives each folder a
 * search filter for its class. LoadFolders and LoadFoldersAsync fetch the class tree from the
 * manager's reference info and walk every base class through AppendRootFolders. Hidden classes get
 * no folder but are still descended, so their visible descendants surface as roots. AppendFolder
 * recurses depth-first, adding each visible class to allFolders and attaching it under the nearest
 * visible ancestor folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References.Catalogs
{
	using Resources = SelroLia.DOCs.Resources;
    public class ClassCatalog : Catalog
    {
        /// <summary>
        /// The catalog passes -1 as its id and a fixed Guid to the base Catalog.
        /// </summary>
        internal ClassCatalog(CatalogManager manager) : base(manager, -1, new Guid("F882D634-44D7-4885-A796-15BE277D3020"), Resources.Strings.Texts.TypesCatalog)
        {

        }

        /// <summary>
        /// Each visible class with no visible ancestor gives a root folder.
        /// </summary>
        internal override void LoadFolders(out List<CatalogFolder> allFolders, out List<CatalogFolder> rootFolders)
        {
            var referenceClassTree = Manager.ReferenceInfo.Classes;

            // Capacities come from the class counts; allFolders can end up smaller because hidden
            // classes are left out.
            allFolders = new List<CatalogFolder>(referenceClassTree.AllClasses.Count);
            rootFolders = new List<CatalogFolder>(referenceClassTree.BaseClasses.Count);

            foreach (var classObject in referenceClassTree.BaseClasses)
            {
                AppendRootFolders(classObject, rootFolders, allFolders);
            }
        }

        /// <summary>
        /// Same walk as LoadFolders; only fetching the class tree is awaited, and
        /// ConfigureAwait(false) lets the rest run without returning to the captured context.
        /// </summary>
        internal override async ValueTask<(List<CatalogFolder> AllFolders, List<CatalogFolder> RootFolders)> LoadFoldersAsync(CancellationToken token)
        {
            var referenceClassTree = await Manager.ReferenceInfo.GetClassesAsync(token).ConfigureAwait(false);

            var allFolders = new List<CatalogFolder>(referenceClassTree.AllClasses.Count);
            var rootFolders = new List<CatalogFolder>(referenceClassTree.BaseClasses.Count);

            foreach (var classObject in referenceClassTree.BaseClasses)
            {
                AppendRootFolders(classObject, rootFolders, allFolders);
            }

            return (allFolders, rootFolders);
        }

        private void AppendRootFolders(ClassObject classObject, List<CatalogFolder> rootFolders, List<CatalogFolder> allFolders)
        {
            // Example: hidden A with visible child B and grandchild C makes B a root folder with C
            // under it.
            if (classObject.Hidden)
            {
                foreach (var childClass in classObject.ChildClasses)
                {
                    AppendRootFolders(childClass, rootFolders, allFolders);
                }

                return;
            }

            ClassCatalogFolder rootFolder = null;
            // rootFolder starts null, and AppendFolder sets it to the folder for this visible
            // class, so the root added next is not null.
            AppendFolder(classObject, null, ref rootFolder, allFolders);
            rootFolders.Add(rootFolder);
        }

        private void AppendFolder(ClassObject classObject, ClassCatalogFolder parentFolder, ref ClassCatalogFolder rootFolder, List<CatalogFolder> allFolders)
        {
            ClassCatalogFolder newFolder = null;

            if (!classObject.Hidden)
            {
                newFolder = new ClassCatalogFolder(this, classObject);

                allFolders.Add(newFolder);

                if (parentFolder != null)
                {
                    parentFolder.AddSubfolder(newFolder);
                }

                if (rootFolder == null)
                {
                    // AppendRootFolders passes in a visible class, which becomes the root; every
                    // class below it has a visible parent folder.
                    rootFolder = newFolder;
                }
            }

            foreach (var childClass in classObject.ChildClasses)
            {
                // A hidden class passes its parent's folder through, so its visible children
                // attach to the nearest visible ancestor instead of being lost.
                AppendFolder(childClass, newFolder ?? parentFolder, ref rootFolder, allFolders);
            }
        }
    }

    public class ClassCatalogFolder : CatalogFolder
    {
        private readonly ClassObject _class;

        /// <summary>
        /// The folder id is the negated absolute class id, so 42 and -42 both give -42. File types
        /// whose IsFile is set get a null icon here.
        /// </summary>
        internal ClassCatalogFolder(ClassCatalog catalog, ClassObject classObject) : base(catalog, -Math.Abs(classObject.Id), classObject.Guid, classObject.Name, (classObject is Files.FileType type) && type.IsFile ? null : classObject.Icon)
        {
            _class = classObject;
        }

        public ClassObject Class => _class;

        internal override Model.Search.Filter CreateSearchFilter()
        {
            var filter = new Model.Search.Filter(Catalog.Manager.ReferenceInfo);
            // Matches objects whose Class system parameter inherits from this folder's class.
            filter.Terms.AddTerm(filter.MasterGroup[Structure.SystemParameterType.Class], ComparisonOperator.IsInheritFrom, _class);

            return filter;
        }

        public override bool HasIcon => true;

        /// <summary>
        /// Returns the icon already held in _iconHolder if loaded, otherwise the class icon;
        /// HasIcon is true regardless.
        /// </summary>
        protected override IconImage LoadIcon()
        {
            if (_iconHolder.IsLoaded)
            {
                return _iconHolder.Icon;
            }

            return _class.Icon;
        }
    }
}
