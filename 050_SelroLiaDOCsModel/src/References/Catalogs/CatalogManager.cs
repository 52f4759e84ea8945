/*
 * Holds the catalogs of one reference as a read-only list that is loaded from the server on first
 * access. Each load wraps every server catalog in a Catalog and always appends one ClassCatalog at
 * the end, then swaps in the whole new list. Lookups take a name or a GUID string and search the
 * catalogs and their folders. Every IList mutator and the indexer setter throw
 * NotSupportedException. Only the internal AddCatalog and RemoveCatalog change the cached list,
 * and only after it has been loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Catalogs
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    public class CatalogManager : IList<Catalog>
    {
        private List<Catalog> _catalogs;
        private Reference _reference;

        /// <summary>
        /// Only the info is stored; the Reference property creates the reference later, on demand.
        /// </summary>
        public CatalogManager(ReferenceInfo referenceInfo)
        {
            ReferenceInfo = referenceInfo ?? throw new ArgumentNullException(nameof(referenceInfo));
        }

        public CatalogManager(Reference reference)
        {
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }

            // Parameter groups that are not references, such as object lists, cannot have catalogs
            // and are rejected.
            if (!reference.ParameterGroup.IsReference)
            {
                throw new ArgumentException(Messages.ObjectListsDoNotSupportCatalogsError, nameof(reference));
            }

            ReferenceInfo = reference.ParameterGroup.ReferenceInfo;
            _reference = reference;
        }

        public ReferenceInfo ReferenceInfo { get; }

        public Reference Reference => _reference ?? (_reference = ReferenceInfo.CreateReference());
        public Search.SearchQueryReference SearchQueries => Reference.SearchQueries;

        public List<Catalog> Find(string name)
        {
            // A blank name gives an empty list, not null.
            if (string.IsNullOrWhiteSpace(name))
            {
                return new List<Catalog>();
            }

            // A string that parses as a GUID is matched by GUID only and never by name, so the
            // result then holds at most one catalog.
            if (Guid.TryParse(name, out var guid))
            {
                var foundCatalog = Find(guid);

                return foundCatalog == null ? new List<Catalog>() : new List<Catalog> { foundCatalog };
            }
            else
            {
                // Exact, case-sensitive name match; several catalogs may share a name.
                return Catalogs.Where(c => c.Name == name).ToList();
            }
        }

        public Catalog Find(Guid guid)
        {
            return Catalogs.FirstOrDefault(c => c.Guid == guid);
        }

        public List<CatalogFolder> FindCatalogFolder(string name)
        {

            // Reading Catalogs here triggers the first load when nothing has been loaded yet.
            if (string.IsNullOrWhiteSpace(name) || Catalogs.Count == 0)
            {
                return new List<CatalogFolder>();
            }

            if (Guid.TryParse(name, out var guid))
            {
                var foundFolder = FindCatalogFolder(guid);

                return foundFolder == null ? new List<CatalogFolder>() : new List<CatalogFolder> { foundFolder };
            }
            else
            {
                // Collects the folders with that name from every catalog, in catalog order.
                return Catalogs.SelectMany(cm => cm.FindCatalogFolders(name)).ToList();
            }
        }

        /// <summary>
        /// Returns the first match, scanning catalogs in list order, or null when none matches.
        /// </summary>
        public CatalogFolder FindCatalogFolder(Guid guid)
        {
            foreach (var catalog in Catalogs)
            {
                var catalogFolder = catalog.FindCatalogFolder(guid);

                if (catalogFolder != null)
                {
                    return catalogFolder;
                }
            }

            return null;
        }

        public void Reload()
        {
            var catalogData = ReferenceInfo.Connection.Server.GetReferenceCatalogs(ReferenceInfo.Id, null);
            FillCatalogs(catalogData);
        }

        public async Task ReloadAsync(CancellationToken token = default)
        {
            // ConfigureAwait(false) means FillCatalogs may run on a thread-pool thread rather than
            // the caller's context.
            var catalogData = await ReferenceInfo.Connection.Server.GetReferenceCatalogsAsync(ReferenceInfo.Id, token).ConfigureAwait(false);
            FillCatalogs(catalogData);
        }

        private void FillCatalogs(List<Data.Catalogs.Catalog> catalogData)
        {
            // The extra slot of capacity is for the ClassCatalog appended after the server
            // catalogs.
            var newCatalogs = new List<Catalog>(catalogData.Count + 1);

            foreach (var serverCatalog in catalogData)
            {
                newCatalogs.Add(new Catalog(this, serverCatalog));
            }

            newCatalogs.Add(new ClassCatalog(this));

            // The list is replaced in a single assignment, so readers see either the old list or
            // the complete new one.
            _catalogs = newCatalogs;
        }

        /// <summary>
        /// The first read loads the catalogs synchronously through Reload, even when the code
        /// around it is async.
        /// </summary>
        private List<Catalog> Catalogs
        {
            get
            {
                if (_catalogs == null)
                {
                    Reload();
                }

                return _catalogs;
            }
        }

        internal void AddCatalog(Catalog catalog)
        {
            // Before the first load there is nothing to update; the next load fetches the catalogs
            // from the server.
            if (_catalogs == null)
            {
                return;
            }

            _catalogs.Add(catalog);
            // Re-sorts with Catalog's own ordering, so the ClassCatalog may move from its place at
            // the end.
            _catalogs.Sort();
        }

        internal void RemoveCatalog(Catalog catalog)
        {
            if (_catalogs == null)
            {
                return;
            }

            _catalogs.Remove(catalog);
        }

        public override string ToString()
        {
            return ReferenceInfo.ToString();
        }

        public int IndexOf(Catalog item)
        {
            return Catalogs.IndexOf(item);
        }

        /// <summary>
        /// Reads are allowed but assignment throws, in line with IsReadOnly.
        /// </summary>
        public Catalog this[int index]
        {
            get => Catalogs[index];
            set => throw new NotSupportedException();
        }

        void IList<Catalog>.Insert(int index, Catalog item)
        {
            throw new NotSupportedException();
        }

        void IList<Catalog>.RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public bool Contains(Catalog item)
        {
            return Catalogs.Contains(item);
        }

        public void CopyTo(Catalog[] array, int arrayIndex)
        {
            Catalogs.CopyTo(array, arrayIndex);
        }

        public int Count => Catalogs.Count;
        public bool IsReadOnly => true;

        void ICollection<Catalog>.Add(Catalog item)
        {
            throw new NotSupportedException();
        }

        void ICollection<Catalog>.Clear()
        {
            throw new NotSupportedException();
        }

        bool ICollection<Catalog>.Remove(Catalog item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<Catalog> GetEnumerator()
        {
            return Catalogs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
