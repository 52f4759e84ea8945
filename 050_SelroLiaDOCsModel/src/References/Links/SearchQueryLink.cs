/*
 * Exposes a read-only link whose objects come from a search over the link group's filter and path,
 * held in a lazily created reference. It never has pending changes, and the data-filling,
 * reference and added-object members inherited from LinkInfo throw NotSupportedException.
 * ClearObjects empties the loaded objects and, when full, swaps in a new lazy holder so the next
 * access builds a fresh reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.ObjectSets;
using SelroLia.DOCs.Model.Permissions;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

using SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.References.Links
{
	public sealed class SearchQueryLink : LinkInfo
	{
		#region Конструкторы

		public SearchQueryLink(ParameterGroup link, DesktopObject masterObject) :
			base(link, masterObject)
		{
			// The reference itself is not built here; the Lazy creates it on first LinkReference
			// access.
			this._linkReference = this.CreateReferenceHolder();
		}

		#endregion

		#region Свойства

		public Filter Filter => this.LinkGroup.SearchQueryLinkFilter;

		public ReferencePath PathToFilter => this.LinkGroup.SearchQueryLinkPathToFilter;

		public ReferenceObjectCollection Objects => this.LinkReference.Objects;

		#endregion

		#region Методы

		/// <summary>
		/// Before any load IsEmptyLinkedObjects is false, so this reads the collection and filters
		/// by type; objects of other types are skipped.
		/// </summary>
		public IEnumerable<TReferenceObject> GetLinkedObjects<TReferenceObject>()
		{
			return this.IsEmptyLinkedObjects
				? Array.Empty<TReferenceObject>()
				: this.LinkReference.Objects.OfType<TReferenceObject>();
		}

		public async ValueTask<IEnumerable<TReferenceObject>> GetLinkedObjectsAsync<TReferenceObject>(
			CancellationToken token = default)
		{
			if(this.IsEmptyLinkedObjects)
			{
				return Array.Empty<TReferenceObject>();
			}

			ReferenceObjectCollection result = this.LinkReference.Objects;

			// Loads only when the collection is not fully Loaded, so a partly loaded collection is
			// loaded again.
			if(result.State != LoadState.Loaded)
			{
				await result.LoadAsync(token).ConfigureAwait(false);
			}

			return result.OfType<TReferenceObject>();
		}

		#region Наследуется от  LinkInfo

		public override bool IsSearchQueryLink => true;

		public override Reference LinkReference => this._linkReference.Value;

		public override bool IsLinkedReferenceInitialized => this._linkReference.IsValueCreated;

		/// <summary>
		/// False until the objects have been loaded, so an unloaded link is never reported empty.
		/// </summary>
		public override bool IsEmptyLinkedObjects => this.IsLoaded && (this.LinkReference.Objects.CountLoaded == 0);

		public override bool IsModified => false;

		public override bool IsLoaded => this.IsLinkedReferenceInitialized && this.LinkReference.Objects.State != LoadState.NotLoaded;

		public override LoadState State => !this.IsLinkedReferenceInitialized ? LoadState.NotLoaded : this.LinkReference.Objects.State;

		public override int CountLoaded => !this.IsLinkedReferenceInitialized ? 0 : this.LinkReference.Objects.CountLoaded;

		public override bool IsLinkedObjectIdsLoaded => false;

		public override bool IsEmptyLinkedObjectsId => IsEmptyLinkedObjects;

		public override bool IsObjectAdded(ReferenceObject @object)
		{
			return false;
		}

		public override bool IsObjectRemoved(ReferenceObject @object)
		{
			return false;
		}

		internal override void OnObjectDeleted(ReferenceObject referenceObject)
		{
		}

		internal override void ClearKeys()
		{
		}

		/// <summary>
		/// If the reference was never built there is nothing to clear and the holder is left as is.
		/// </summary>
		internal override void ClearObjects(bool full = true)
		{
			if(!this._linkReference.IsValueCreated)
			{
				return;
			}

			this._linkReference.Value.Objects.Clear();

			if(full)
			{
				// A new Lazy is needed because a created Lazy always returns the same reference.
				this._linkReference = this.CreateReferenceHolder();
			}
		}

		/// <summary>
		/// Unlike OneToManyLinkToComplexHierarchy, accepts added objects by passing them straight
		/// to the collection's loader.
		/// </summary>
		internal override void OnObjectAdded(ReferenceObject referenceObject)
		{
			this.Objects._loader.AddObject(referenceObject);
		}

		#endregion

		#region Защищенные методы

		private Lazy<Reference> CreateReferenceHolder()
		{
			// Lazy's default thread-safety mode runs this factory at most once per holder.
			return new Lazy<Reference>(
				() => Reference.GetLinkReference(this, null));
		}

		#endregion
		#endregion

		#region Реализация абстрактных методов LinkInfo

		internal override void FillComplexHierarchyLinkData(HierarchyLinkData dataObject)
		{
			throw new NotSupportedException();
		}

		internal override void FillReferenceDataObject(ReferenceDataObject dataObject)
		{
			throw new NotSupportedException();
		}

		internal override List<ReferenceObject> GetAddedObjects()
		{
			throw new NotSupportedException();
		}

		internal override Reference GetReference(ReferenceDataObject dataObject)
		{
			throw new NotSupportedException();
		}

		internal override void OnLinkedObjectLoaded(ReferenceObject linkedObject)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region Закрытые поля

		private Lazy<Reference> _linkReference;

		#endregion
	}
}
