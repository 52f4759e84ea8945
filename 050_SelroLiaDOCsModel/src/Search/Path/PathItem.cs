/*
 * Models one node of a search reference path. Each node lazily builds and caches its child nodes
 * and comparison operators. Value lookup, load checks and matching are delegated down the path by
 * index. A lookup made before the children are loaded can create a single child on demand and keep
 * it as a temporary item, which is swapped into the full list when the list loads, so the same
 * instance is kept. Equality combines the runtime type, a subclass core comparison and the parent
 * chain, while IsSame skips the parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectValues;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Search.Path
{
    public abstract class PathItem : IEquatable<PathItem>
    {
        /// <summary>
        /// Null until first read; then holds the full child list, which AddItems may later extend.
        /// </summary>
        private List<PathItem> _items;
        /// <summary>
        /// A child created on demand while _items is still null; later lookups reuse it, and
        /// AddItems merges it into the loaded list.
        /// </summary>
        private PathItem _tempChildItem;
        /// <summary>
        /// Filled from GetOperators on the first read of Operators, then cached; ReloadItems does
        /// not clear it.
        /// </summary>
        private List<ComparisonOperator> _operators;

        public abstract string Name { get; }

        public abstract PathItemType Type { get; }

        protected abstract List<PathItem> GetItems();

        protected abstract List<ComparisonOperator> GetOperators();

        protected abstract PathItem Clone(PathItem parent);

        internal abstract PathItem FindCopyInParent(PathItem parent);

        protected abstract bool EqualsCore(PathItem other);

        protected abstract int GetHashCodeCore();

        protected PathItem(PathItem parent)
        {
            this.Parent = parent;
        }

        public PathItem Parent { get; }

        public ReadOnlyCollection<PathItem> Items => this.GetItemsInternal().AsReadOnly();

        /// <summary>
        /// Loads the children on the first call through AddItems, so any temporary child takes the
        /// place of its equal in the new list.
        /// </summary>
        private List<PathItem> GetItemsInternal()
        {
            if (this._items == null)
            {
                this.AddItems(this.GetItems());
            }

            return this._items;
        }

        /// <summary>
        /// While the children are unloaded, this first asks TryCreateChildItem for one child. The
        /// first child created is cached and returned. A later child equal to it returns the cached
        /// instance, so callers share one object. If creation gives null, a wrong type or an
        /// unequal child, the full list is loaded and searched with searchFunc, or else for the
        /// first item of the type.
        /// </summary>
        protected internal TPathItem FindChildItem<TPathItem>(object searchParameter, Func<IEnumerable<TPathItem>, TPathItem> searchFunc = null)
            where TPathItem : PathItem
        {
            if (this._items == null)
            {
                if (this.TryCreateChildItem(searchParameter) is TPathItem childItem)
                {
                    if (this._tempChildItem is null)
                    {
                        this._tempChildItem = childItem;
                        return childItem;
                    }

                    if (this._tempChildItem.Equals(childItem))
                    {
                        return (TPathItem)this._tempChildItem;
                    }
                }
            }

            if (searchFunc != null)
            {
                return searchFunc(this.GetItemsInternal().OfType<TPathItem>());
            }

            return this.GetItemsInternal().OfType<TPathItem>().FirstOrDefault();
        }

        /// <summary>
        /// The default creates nothing, so the generic lookup falls through to loading the full
        /// list.
        /// </summary>
        protected virtual PathItem TryCreateChildItem(object searchParameter)
        {
            return null;
        }

        /// <summary>
        /// Checks the temporary child first so an unloaded node isn't forced to load; otherwise
        /// reading Items loads the list and an equal item is searched for.
        /// </summary>
        internal PathItem FindChildItem(PathItem pathItem)
        {
            if (pathItem == null)
            {
                throw new ArgumentNullException(nameof(pathItem));
            }

            if (this._tempChildItem?.Equals(pathItem) == true)
            {
                return this._tempChildItem;
            }

            return this.Items.FirstOrDefault(i => i.Equals(pathItem));
        }

        /// <summary>
        /// Puts the temporary child at the position of its equal in items, so the instance handed
        /// out earlier stays in the list; the temporary child is cleared whether or not a match was
        /// found. The caller's list itself becomes the cache, and later calls append to it without
        /// checking for duplicates.
        /// </summary>
        protected void AddItems(List<PathItem> items)
        {
            if (this._tempChildItem != null)
            {
                var index = items.FindIndex(i => i.Equals(this._tempChildItem));
                if (index >= 0)
                {
                    items.RemoveAt(index);
                    items.Insert(index, this._tempChildItem);
                }

                this._tempChildItem = null;
            }

            if (this._items == null)
            {
                this._items = items;
            }
            else
            {
                this._items.AddRange(items);
            }
        }

        /// <summary>
        /// Drops the child cache and temporary child so the next access rebuilds them from
        /// GetItems.
        /// </summary>
        public void ReloadItems()
        {
            this._items = null;
            this._tempChildItem = null;
        }

        public ReadOnlyCollection<ComparisonOperator> Operators => (this._operators ?? (this._operators = this.GetOperators())).AsReadOnly();

        /// <summary>
        /// Walks up the parents until a node that overrides Path; a parentless node without an
        /// override throws InvalidOperationException.
        /// </summary>
        public virtual ReferencePath Path
        {
            get
            {
                if (this.Parent == null)
                {
                    throw new InvalidOperationException(nameof(this.Parent));
                }

                return this.Parent.Path;
            }
        }

        public virtual IconImage Icon => null;

        [Obsolete("Use SupportSearchType")]
        public bool SupportsSearch => this.SupportSearchType != SupportSearchTypes.NotSupported;

        public virtual SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

        internal virtual bool Serializable => true;

        public virtual bool UseLinkSeparator => false;

        /// <summary>
        /// Serializable nodes use their Guid-mode serialization as the id; others use
        /// GetNonSerializableUniqueId, which is empty by default.
        /// </summary>
        public string GetUniqueId()
        {
            if (!this.Serializable)
            {
                return this.GetNonSerializableUniqueId();
            }

            return this.Serialize(ObjectSerializationMode.Guid);
        }

        protected virtual string GetNonSerializableUniqueId()
        {
            return string.Empty;
        }

        public virtual bool IsOneToMany()
        {
            return false;
        }

        public virtual bool SkipUsingServerTermValue(ComparisonOperator comparisonOperator)
        {
            return false;
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// The base form is just Name; non-serializable nodes give an empty string.
        /// </summary>
        internal virtual string Serialize(ObjectSerializationMode mode)
        {
            if (!this.Serializable)
            {
                return string.Empty;
            }

            return this.Name;
        }

        /// <summary>
        /// index is this node's position in Path, and the base passes the call to the node at index
        /// + 1. For a path of 3 items called at index 2, 3 &gt; 3 is false, so ObjectValue.Null is
        /// returned.
        /// </summary>
        internal virtual ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link,
            ReferenceObjectInstance objectInstance)
        {
            if (this.Path.Count > index + 1)
            {
                return this.Path[index + 1].GetValue(index + 1, settings, @object, link, objectInstance);
            }

            return ObjectValue.Null;
        }

        /// <summary>
        /// True when this node is last in the path; otherwise the next node decides.
        /// </summary>
        internal virtual bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
        {
            return this.Path.Count <= index + 1 || this.Path[index + 1].IsLoaded(index + 1, @object, link);
        }

        /// <summary>
        /// Collects the next node's value, flattening a collection into result; the object instance
        /// is passed as null. At the end of the path it adds the object, or the link if there is no
        /// object, and nothing if both are null.
        /// </summary>
        internal void AddValues(int index, PathCalculationSettings settings, List<ObjectValue> result, ReferenceObject @object,
            ComplexHierarchyLink link = null)
        {
            if (this.Path.Count > index + 1)
            {
                var value = this.Path[index + 1].GetValue(index + 1, settings, @object, link, null);
                if (value.IsCollection)
                {
                    result.AddRange((ObjectValueCollection)value);
                }
                else
                {
                    result.Add(value);
                }
            }
            else if (@object != null)
            {
                result.Add(new ReferenceObjectValue(@object, link));
            }
            else if (link != null)
            {
                result.Add(new ComplexHierarchyLinkValue(link));
            }
        }

        /// <summary>
        /// Clones loaded children with item as their new parent and copies the operator list.
        /// Caches that aren't loaded stay null in the copy, so it loads its own.
        /// </summary>
        protected virtual void CopyTo(PathItem item)
        {
            if (this._items != null)
            {
                item._items = this._items.Select(i => i.Clone(item)).ToList();
            }

            if (this._operators != null)
            {
                item._operators = this._operators.ToList();
            }
        }

        /// <summary>
        /// By default the term's operator builds the server item.
        /// </summary>
        internal virtual Data.Search.TermGroupItem ToTermGroupItem(Term term, MacroContext formulaContext)
        {
            return term.Operator.GetServerItem(term, formulaContext);
        }

        /// <summary>
        /// The base node supports no term values.
        /// </summary>
        internal virtual bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError)
        {
            throw new NotSupportedException();
        }

        internal virtual string SerializeTermValue(object value, ObjectSerializationMode mode)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A null value parses to null; any other string throws.
        /// </summary>
        internal virtual object ParseTermValue(string value)
        {
            if (value != null)
            {
                throw new NotSupportedException();
            }

            return null;
        }

        internal virtual object GetServerTermValue(object value)
        {
            throw new NotSupportedException();
        }

        internal virtual void AddToSearchField(SearchField searchField)
        {

        }

        /// <summary>
        /// The base node has no named children; it reports failure either as false or as an
        /// ArgumentException with a localized message.
        /// </summary>
        internal virtual bool AddItem(string name, bool throwOnError)
        {
            if (throwOnError)
            {
                throw new ArgumentException(
                    $"{string.Format(Strings.Messages.ItemNotContainItemError, this.Name, name)}");
            }

            return false;
        }

        /// <summary>
        /// Passes the match to the next node with objectInstance dropped; returns false at the end
        /// of the path.
        /// </summary>
        internal virtual bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance,
            ComparisonOperator @operator, object value)
        {
            return this.Path.Count > index + 1 && this.Path[index + 1].Match(index + 1, @object, link, null, @operator, value);
        }

        internal virtual LoadSettings AddToLoadSettings(LoadSettings loadSettings)
        {
            return loadSettings;
        }

        /// <summary>
        /// The base node needs nothing loaded, so it reports itself as contained and passes the
        /// settings on unchanged.
        /// </summary>
        internal virtual bool ContainsInLoadSettings(LoadSettings loadSettings, out LoadSettings next)
        {
            next = loadSettings;
            return true;
        }

        /// <summary>
        /// Parents are compared recursively, so nodes with equal cores under different parents are
        /// not equal.
        /// </summary>
        public bool Equals(PathItem other)
        {
            return other != null && this.GetType() == other.GetType() && this.EqualsCore(other) && object.Equals(this.Parent, other.Parent);
        }

        /// <summary>
        /// Like Equals, but ignores the parent.
        /// </summary>
        public bool IsSame(PathItem other)
        {
            return other != null && this.GetType() == other.GetType() && this.EqualsCore(other);
        }

        /// <summary>
        /// Sealed so that subclasses customise equality only through EqualsCore; the type check
        /// guards the cast.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return this.Equals((PathItem)obj);
        }

        /// <summary>
        /// Only the subclass core feeds the hash; the parent is not included.
        /// </summary>
        public sealed override int GetHashCode()
        {
            return this.GetHashCodeCore();
        }

        /// <summary>
        /// object.Equals handles nulls, then calls the sealed override.
        /// </summary>
        public static bool operator ==(PathItem left, PathItem right)
        {
            return object.Equals(left, right);
        }

        public static bool operator !=(PathItem left, PathItem right)
        {
            return !object.Equals(left, right);
        }
    }
}
