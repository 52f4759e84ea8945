/*
 * Holds the child items of one menu group. It keeps each item's Parent pointed at that owner and
 * refuses inserts when the owner's chain of groups is longer than ten. FindByUrl walks these
 * collections level by level along a slash-separated address and calls Sort on each level it
 * enters. The first Sort call on a collection whose owner is a ReferenceCatalogFolderGroup runs a
 * private synchronizer, which adds, removes and renames reference and folder links to match the
 * catalog folder and can save the configuration. That call then caches an ordered view grouped by
 * link type, and since new folder groups sort their own children while being built,
 * synchronization spreads down the folder tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    /// <summary>
    /// Коллекция ссылок для web клиента.
    /// </summary>
    public class LinkGroupCollection : Collection<MenuLinkGroup>, ICloneable
    {
        /// <summary>
        /// The owner is fixed here and becomes the Parent of every item inserted or set later; a
        /// null owner throws ArgumentNullException.
        /// </summary>
        public LinkGroupCollection(MenuLinkGroup ownerGroup)
        {
            if (ownerGroup == null)
                throw new ArgumentNullException("ownerGroup");

            OwnerGroup = ownerGroup;
        }

        /// <summary>
        /// LinkGroupCollection Element Owner
        /// </summary>
        public MenuLinkGroup OwnerGroup { get; private set; }

        /// <summary>
        /// Insert <b>MenuLinkGroup</b> to collection
        /// </summary>
        /// <param name="index">The index in the collection</param>
        /// <param name="item"><b>MenuLinkGroup</b> for adding</param>
        protected override void InsertItem(int index, MenuLinkGroup item)
        {
            // Depth is checked before the parent link is written, so a rejected item keeps its old
            // Parent and the list is left unchanged.
            ValidateAddItem(true);
            item.Parent = OwnerGroup;
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Set item in collection
        /// </summary>
        /// <param name="index">The index in the collection</param>
        /// <param name="item"><b>MenuLinkGroup</b> for adding</param>
        protected override void SetItem(int index, MenuLinkGroup item)
        {
            // Replacing an item goes through the same depth check and reparenting as an insert;
            // the item being replaced is not touched and still has this owner as Parent.
            ValidateAddItem(true);
            item.Parent = OwnerGroup;
            base.SetItem(index, item);
        }

        /// <summary>
        /// Validate to linking <b>MenuLinkGroup</b> in menu hierarchy
        /// </summary>
        /// <param name="throwException">Signal to Exception throwing </param>
        /// <returns>Validation result</returns>
        public bool ValidateAddItem(bool throwException)
        {
            bool valid = true;
            // Counts the owner and each ancestor above it: a root owner with no parent gives depth
            // 1, and an owner with ten ancestors gives 11, which fails.
            int depth = 0;

            var group = OwnerGroup;
            while (group != null)
            {
                group = group.Parent;
                depth++;
            }
            // Up to ten groups in the chain are allowed; with throwException false the caller gets
            // false instead of an exception.
            valid = depth <= 10;

            if (throwException && !valid)
                throw new InvalidOperationException(Strings.Messages.MenuHierarchyLevelError);

            return valid;
        }

        /// <summary>
        /// Create a copy collection
        /// </summary>
        public LinkGroupCollection Clone()
        {
            // The copy keeps the same OwnerGroup; each item is cloned and added through Add, so
            // InsertItem re-runs the depth check and sets the clone's Parent to that owner.
            LinkGroupCollection collection = new LinkGroupCollection(OwnerGroup);
            foreach (MenuLinkGroup item in this)
                collection.Add(item.Clone());
            return collection;
        }

        /// <summary>
        /// Find <b>MenuLinkGroup</b> in menu hierarchy
        /// </summary>
        /// <param name="uri">Path to <b>MenuLinkGroup</b></param>
        /// <returns>Found <b>MenuLinkGroup</b></returns>
        public MenuLinkGroup FindByUrl(string uri)
        {
            // Empty segments from leading, trailing or doubled slashes are skipped, so
            // "/Docs//Invoices/" looks for Docs in this collection and then for Invoices among the
            // children of Docs; an empty or all-slash uri returns null.
            string[] path = uri.Split('/');
            int index = 0;
            MenuLinkGroup menuLink = null;
            var items = this.Items;
            while (index != path.Length)
            {
                if (!string.IsNullOrEmpty(path[index]))
                {
                    // Only the first item with a matching Address is taken at each level; once a
                    // segment finds nothing, menuLink and items stay null for the rest of the path
                    // and null is returned.
                    menuLink = items?.FirstOrDefault(x => x.Address == path[index]);

                    // Sort is called for its side effect: the first call on a child collection
                    // synchronizes folder contents before the next segment is searched, while its
                    // ordered result is discarded and the search runs over the unsorted Items.
                    items = menuLink?.Children;
                    (items as LinkGroupCollection)?.Sort();
                }

                index++;
            }
            return menuLink;
        }
        /// <summary>
        /// Builds a fresh synchronizer on each call; it does nothing unless the owner is a
        /// ReferenceCatalogFolderGroup.
        /// </summary>
        private void SynchronizeReferenceLinks(bool synchronize = false)
            => new LinkSynchronizer(this).SyncLinks(synchronize);

        private class LinkSynchronizer
        {   
            /// <summary>
            /// Set whenever a link is added, removed or renamed; together with the save flag it
            /// decides whether the configuration is saved.
            /// </summary>
            bool _structureChanged;
            bool _saveConfiguration;

            ReferenceCatalogFolder _folder;
            WebConfiguration _config;
            IList<MenuLinkGroup> _links;
            /// <summary>
            /// _linksList is a snapshot taken at construction, so the removal loops can iterate it
            /// while removing from the live collection, which would throw if iterated directly.
            /// </summary>
            List<MenuLinkGroup> _linksList;

            public LinkSynchronizer(LinkGroupCollection collection)
            {
                if (collection.OwnerGroup is null)
                    return;
                // For any other owner type _folder stays null and SyncLinks returns at once.
                // Reading ReferenceCatalogFolder may look the folder up through the owner's
                // configuration.
                if (collection.OwnerGroup is ReferenceCatalogFolderGroup folderGroup)
                {
                    _folder = folderGroup.ReferenceCatalogFolder;
                    _config = collection.OwnerGroup.Configuration;
                    _links = collection;
                    _linksList = _links.ToList();
                }
            }

            public void SyncLinks(bool saveConfiguration = false)
            {
                if (_folder is null) return;
                _saveConfiguration = saveConfiguration;
                // References are synchronized before subfolders; saving happens only when
                // requested, something changed and the configuration reports CanEdit.
                SynchronizeReferenceLinks();
                SynchronizeFolderLinks();
                if (_saveConfiguration && _structureChanged && _config.CanEdit)
                    _config.Save();
            }

            // заполнение справочников
            private void SynchronizeReferenceLinks()
            {
                // удаляем не существующие
                foreach (var item in _linksList.OfType<ReferenceLink>())
                {
                    ReferenceInfo reference = item.Reference;
                    // Links whose reference cannot be resolved or is not in Normal activity status
                    // are dropped.
                    if (item.Reference == null
                        || item.Reference.ActivityStatus != Structure.GroupActivityStatus.Normal)
                    {
                        _links.Remove(item);
                        _structureChanged = true;
                        continue;
                    }
                    // переименование
                    if (item.Text != reference.Name)
                    {
                        // The assignment goes through ReferenceLink.Text, which stores an empty
                        // SourceText when the value equals the reference name; a custom title such
                        // as "My list" on a reference named "Orders" is therefore replaced, and
                        // the link then follows later renames.
                        item.Text = reference.Name;
                        _structureChanged = true;
                    }
                }
                // добавляем новые
                foreach (var item in this._folder.References)
                {
                    // ищем по ранее добавленному
                    if (_links.OfType<ReferenceLink>().FirstOrDefault(x => x.Reference == item) != null)
                        continue;

                    // Each folder reference without a matching link gets one whose Address is the
                    // reference's table name; Add runs the depth check and sets its Parent.
                    _links.Add(new ReferenceLink { Reference = item, Address = item.Description.TableName });
                    _structureChanged = true;
                }
            }

            private void SynchronizeFolderLinks()
            {
                // Folder groups whose folder is no longer among this folder's subfolders are
                // removed, and the others are renamed to the folder name in the same way as
                // reference links.
                foreach (var item in _linksList.OfType<ReferenceCatalogFolderGroup>())
                {
                    var folder = _folder.Folders.FirstOrDefault(x => x == item.ReferenceCatalogFolder);
                    if (folder is null)
                    {
                        _links.Remove(item);
                        _structureChanged = true;
                        continue;
                    }
                    if (item.Text != folder.Name)
                    {
                        item.Text = folder.Name;
                        _structureChanged = true;
                    }
                }
                foreach (var item in _folder.Folders)
                {
                    if (_links.OfType<ReferenceCatalogFolderGroup>().FirstOrDefault(x => x.ReferenceCatalogFolder == item) != null)
                        continue;
                    // The new group's constructor already sorts, and so synchronizes, its own
                    // children, which builds whole subtrees recursively; the Sort on the next line
                    // only returns the cached order.
                    var folderGroup = new ReferenceCatalogFolderGroup(item, _config);
                    folderGroup.Children.Sort();
                    _links.Add(folderGroup);
                    _structureChanged = true;
                }
            }
        }

        /// <summary>
        /// Sort the collection.
        /// </summary>
        /// <param name="saveConfiguration">If true, then save configuration.</param>
        public IEnumerable<MenuLinkGroup> Sort(bool saveConfiguration = false)
        {
            // Synchronization and query building happen only on the first call; later calls return
            // the cached query and ignore saveConfiguration.
            if (_sortedLinks is null)
            {
                this.SynchronizeReferenceLinks(saveConfiguration);

                // The query is deferred, so each enumeration reads the current Items. The order is
                // reference links, folder groups, items of exactly MenuLinkGroup type, hyperlinks,
                // working-page links and then system-window links, each group ordered by Text;
                // Items [HyperLink A, ReferenceLink Z, ReferenceLink B] yield B, Z, A. An item of
                // any other type is left out.
                _sortedLinks = ((IEnumerable<MenuLinkGroup>)
                    Items.OfType<ReferenceLink>().OrderBy(x => x.Text))
                    .Concat(Items.OfType<ReferenceCatalogFolderGroup>().OrderBy(x => x.Text))
                    .Concat(Items.Where(x => x.GetType() == typeof(MenuLinkGroup)).OrderBy(x => x.Text))
                    .Concat(Items.OfType<HyperLink>().OrderBy(x => x.Text))
                    .Concat(Items.OfType<WorkingPageLink>().OrderBy(x => x.Text))
                    .Concat(Items.OfType<SystemWindowLink>().OrderBy(x => x.Text));
            }
            return _sortedLinks;
        }
        /// <summary>
        /// Null until the first Sort; nothing in this class clears it afterwards.
        /// </summary>
        private IEnumerable<MenuLinkGroup> _sortedLinks;

        /// <summary>
        /// Explicit ICloneable member returning the typed copy.
        /// </summary>
        object ICloneable.Clone() => this.Clone();
    }
}
