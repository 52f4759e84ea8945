/*
 * Tracks a one-to-many link from a master object to complex hierarchy links, keeping the linked
 * entries in a loader and the unsaved changes as two sets of link ids, one for additions and one
 * for deletions. Add and remove methods validate the entry, load through the loader, change the
 * loader's list and then record the id, so that adding a pending deletion cancels it and removing
 * a pending addition cancels it. The Fill methods write both id sets into outgoing data objects,
 * and ResetState forgets them. CopyTo moves loaded entries and pending sets to another instance of
 * this class. SetContext and GetContext keep an optional byte-array context per linked id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.ObjectSets;
using SelroLia.DOCs.Model.Structure;

using SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using LinkType = SelroLia.DOCs.Model.Structure.LinkType;

namespace SelroLia.DOCs.Model.References.Links
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	public class OneToManyLinkToComplexHierarchy : LinkInfo
	{
		#region Конструкторы

		/// <summary>
		/// The manager is used only for its owner desktop object, which becomes the master of this
		/// link; the manager itself is not kept.
		/// </summary>
		internal OneToManyLinkToComplexHierarchy(ParameterGroup linkGroup, OneToManyLinkToComplexHierarchyManager manager)
			: base(linkGroup, manager.OwnerDesktopObject)
		{
		}

		#endregion

		#region Свойства

		/// <summary>
		/// ClearObjects checks this flag, so while either pending set holds an id the loaded
		/// entries are not discarded.
		/// </summary>
		public override bool IsModified => this._addedComplexLinks != null && this._addedComplexLinks.Count > 0 ||
										   this._deletedComplexLinks != null && this._deletedComplexLinks.Count > 0;

		public override bool IsLinkOneToMany => true;

		/// <summary>
		/// Created on first access; ClearObjects with full set to true resets it to null, so the
		/// next access builds a new reference.
		/// </summary>
		public override Reference LinkReference => this._linkReference ??= Reference.GetLinkReference(this, null);

		public ReferenceObjectCollection Objects => this.LinkReference.Objects;

		internal LinkToComplexHierarchyLoader Loader => this.Objects._loader as LinkToComplexHierarchyLoader;

		public sealed override bool IsLinkedObjectIdsLoaded { get; }

		/// <summary>
		/// Because this is always false, IsEmptyLinkedObjects depends only on
		/// IsEmptyLinkedReference.
		/// </summary>
		public sealed override bool IsEmptyLinkedObjectsId => false;

		public override bool IsLinkedReferenceInitialized => this._linkReference is not null;

		public override bool IsEmptyLinkedObjects => this.IsEmptyLinkedObjectsId || this.IsEmptyLinkedReference;

		/// <summary>
		/// A link with pending changes counts as loaded even when its reference has not been
		/// created yet.
		/// </summary>
		public override bool IsLoaded => this.IsModified || this._linkReference is not null && this._linkReference.Objects.State != LoadState.NotLoaded;

		/// <summary>
		/// Checks the backing field first, so reading State never creates the link reference.
		/// </summary>
		public override LoadState State => !this.IsLinkedReferenceInitialized ? LoadState.NotLoaded : this.LinkReference.Objects.State;

		public override int CountLoaded => !this.IsEmptyLinkedObjects ? this.LinkReference.Objects.CountLoaded : 0;

		/// <summary>
		/// True only when the reference exists, is fully loaded and holds zero entries; a missing
		/// or partly loaded reference is not treated as empty, so callers go on to load it.
		/// </summary>
		protected bool IsEmptyLinkedReference
		{
			get
			{
				var linkReference = this._linkReference;
				return linkReference is not null && linkReference.Objects.State == LoadState.Loaded && linkReference.Objects.CountLoaded == 0;
			}
		}

		#endregion

		#region Методы

		/// <summary>
		/// Skips loading when the link is already known to be empty; otherwise the returned list
		/// comes from the loader and so includes entries added since the last save.
		/// </summary>
		public IReadOnlyCollection<ComplexHierarchyLink> GetLinkedComplexLinks()
		{
			if(this.IsEmptyLinkedObjects)
			{
				return Array.Empty<ComplexHierarchyLink>();
			}

			this.Loader.LoadNext(this.LinkReference.LoadSettings, count: -1);

			return this.Loader.GetLinks();
		}

		public async ValueTask<IReadOnlyCollection<ComplexHierarchyLink>> GetLinkedComplexLinksAsync(CancellationToken token = default)
		{
			if(this.IsEmptyLinkedObjects)
			{
				return Array.Empty<ComplexHierarchyLink>();
			}

			await this.Loader.LoadNextAsync(this.LinkReference.LoadSettings, count: -1, token: token).ConfigureAwait(false);

			return this.Loader.GetLinks();
		}

		/// <summary>
		/// Replaces the loader's list only; the pending added and deleted id sets are left
		/// unchanged.
		/// </summary>
		internal void SetComplexLinks(List<ComplexHierarchyLink> links)
		{
			this.Loader.SetLinks(links);
		}

		/// <summary>
		/// Passing an existing set makes a separate copy, so two links never share one set; derived
		/// classes can override this to change how the set is built.
		/// </summary>
		internal virtual HashSet<int> CreateComplexLinkHashSet(HashSet<int>? other = null)
		{
			return other is null ? new HashSet<int>() : new HashSet<int>(other);
		}

		/// <summary>
		/// Checks run in this order: null, the entry's reference must be the slave group's
		/// reference, the entry must not have an Id of 0, and then the master must allow changes,
		/// which may itself throw.
		/// </summary>
		private void ValidateAddChange(ComplexHierarchyLink? linkedComplexLink)
		{
			if(linkedComplexLink is null)
				throw new ArgumentNullException(nameof(linkedComplexLink));

			var requiredReferenceId = this.LinkGroup.SlaveGroup.ReferenceGroup.Id;

			var linkedComplexLinkReferenceId = linkedComplexLink.Reference.Id;

			if(linkedComplexLinkReferenceId != requiredReferenceId)
			{
				throw new ArgumentException(
					string.Format(Messages.AddingLinkedObjectIsNotInRequiredReferenceError,
						linkedComplexLink,
						this.LinkReference,
						this.LinkReference.ParameterGroup),
					nameof(linkedComplexLink));
			}

			if(linkedComplexLink.Id == 0)
			{
				throw new ArgumentException(
					string.Format(Messages.CanNotCreateLinkToNewComplexLinkError, linkedComplexLink));
			}

			this.Master.ValidateChanging();
		}

		/// <summary>
		/// Returns null and records nothing when an equal entry is already loaded; otherwise it
		/// returns the copy that was stored in this link.
		/// </summary>
		public ComplexHierarchyLink? AddLinkedComplexLink(ComplexHierarchyLink linkedComplexLink)
		{
			this.ValidateAddChange(linkedComplexLink);

			this.Loader.LoadNext(this.LinkReference.LoadSettings, count: -1);

			if(this.Loader.GetLinks().Contains(linkedComplexLink))
			{
				return null;
			}

			return this.ToAddObjectContainer(linkedComplexLink);
		}


		public async ValueTask<ComplexHierarchyLink?> AddLinkedComplexLinkAsync(ComplexHierarchyLink linkedComplexLink)
		{
			this.ValidateAddChange(linkedComplexLink);

			await this.Loader.LoadNextAsync(this.LinkReference.LoadSettings, count: -1).ConfigureAwait(false);

			if(this.Loader.GetLinks().Contains(linkedComplexLink))
			{
				return null;
			}

			return this.ToAddObjectContainer(linkedComplexLink);
		}

		/// <summary>
		/// Returns false both when the set has not been created and when it did not contain the id.
		/// </summary>
		private static bool RemoveLinkFromHashSet(HashSet<int>? hashSet, ComplexHierarchyLink link)
		{
			return hashSet?.Remove(link.Id) ?? false;
		}

		internal override void OnObjectAdded(ReferenceObject referenceObject)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The entry is copied into this link's reference before it is stored. If its id was
		/// pending deletion, that deletion is cancelled and no addition is recorded: removing id 5
		/// and then adding it again turns the deleted set from {5} into {} and leaves the added set
		/// untouched.
		/// </summary>
		private ComplexHierarchyLink ToAddObjectContainer(ComplexHierarchyLink linkedComplexLink)
		{
			linkedComplexLink = linkedComplexLink.CopyTo(this.LinkReference);

			this.Loader.AddLink(linkedComplexLink);

			if(RemoveLinkFromHashSet(this._deletedComplexLinks, linkedComplexLink))
			{
				return linkedComplexLink;
			}

			this._addedComplexLinks ??= this.CreateComplexLinkHashSet();
			this._addedComplexLinks.Add(linkedComplexLink.Id);

			return linkedComplexLink;
		}

		/// <summary>
		/// Unlike the add check, invalid input returns false instead of throwing. For a table
		/// one-to-many group it also requires the entry's link to share this link's root master.
		/// The master's ValidateChanging runs only after all checks pass.
		/// </summary>
		private bool ValidateRemoveChange(ComplexHierarchyLink? linkedComplexLink)
		{
			if(linkedComplexLink == null ||
			   linkedComplexLink.Reference.Id != this.LinkGroup.SlaveGroup.ReferenceGroup.Id || 
			   linkedComplexLink.Reference.ParameterGroup.IsTableOneToMany && this.RootMasterObject != linkedComplexLink.Reference.LinkInfo.RootMasterObject ||
			   linkedComplexLink.Id == 0)
			{
				return false;
			}

			this.Master.ValidateChanging();
			return true;
		}
		
		/// <summary>
		/// Returns false when validation fails, when nothing is loaded or when the loader does not
		/// hold the entry; only a real removal is recorded.
		/// </summary>
		public bool RemoveLinkedComplexLink(ComplexHierarchyLink? linkedComplexLink)
		{
			if(!this.ValidateRemoveChange(linkedComplexLink))
			{
				return false;
			}

			this.Loader.LoadNext(this.LinkReference.LoadSettings, count: -1);

			if(this.Loader.CountLoaded == 0 || !this.Loader.RemoveLink(linkedComplexLink))
			{
				return false;
			}

			this.ToDeleteObjectsContainer(linkedComplexLink);
			return true;
		}

		public async ValueTask<bool> RemoveLinkedComplexLinkAsync(ComplexHierarchyLink linkedComplexLink)
		{
			if(!this.ValidateRemoveChange(linkedComplexLink))
			{
				return false;
			}

			await this.Loader.LoadNextAsync(this.LinkReference.LoadSettings, count: -1).ConfigureAwait(false);

			if(this.Loader.CountLoaded == 0 || !this.Loader.RemoveLink(linkedComplexLink))
			{
				return false;

			}

			this.ToDeleteObjectsContainer(linkedComplexLink);
			return true;
		}

		internal override void OnObjectDeleted(ReferenceObject referenceObject)
		{
		}

		/// <summary>
		/// An id that was pending addition is simply dropped, so adding id 7 and then removing it
		/// leaves both sets empty; any other id is recorded as deleted.
		/// </summary>
		private void ToDeleteObjectsContainer(ComplexHierarchyLink linkedComplexLink)
		{
			if(this.Loader.CountLoaded != 0)
			{
				this.Loader.RemoveLink(linkedComplexLink);
			}

			if(RemoveLinkFromHashSet(this._addedComplexLinks, linkedComplexLink))
			{
				return;
			}

			this._deletedComplexLinks ??= this.CreateComplexLinkHashSet();
			this._deletedComplexLinks.Add(linkedComplexLink.Id);
		}

		/// <summary>
		/// Each entry goes through the single-entry removal, so it gets the same validation and the
		/// same bookkeeping in the pending sets.
		/// </summary>
		public void RemoveAll()
		{
			this.Master.ValidateChanging();

			this.Loader.LoadNext(this.LinkReference.LoadSettings, count: -1);

			foreach(var link in this.Loader.GetLinks())
			{
				this.RemoveLinkedComplexLink(link);
			}
		}

		public async ValueTask RemoveAllAsync()
		{
			this.Master.ValidateChanging();
			await this.Loader.LoadNextAsync(this.LinkReference.LoadSettings, count: -1).ConfigureAwait(false);
			var links = this.Loader.GetLinks();
			foreach(var link in links)
			{
				await this.RemoveLinkedComplexLinkAsync(link).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Does nothing when the target is not of this class. With no context the target mirrors
		/// this link's entries and pending sets; with a context the entries are copied only for
		/// many-to-many or asymmetric groups, or when linked prototypes are copied and a copy set
		/// is given.
		/// </summary>
		internal override void CopyTo(LinkInfo link, CopyReferenceObjectsContext context)
		{
			if(link is not OneToManyLinkToComplexHierarchy linkInfo) return;

			if(context is null)
			{
				if(this.State == LoadState.NotLoaded)
				{
					// коммитим не загруженный справочник, но уже есть выбранные связи
					var addedLinks = this.GetAddedComplexLinks();
					var hasAddedLinks = !addedLinks.IsNullOrEmpty();

					// The target loader receives null through SetLinks only when there are added
					// entries to carry over or the target's reference already exists, and then
					// gets each added entry.
					if(hasAddedLinks || linkInfo.IsLinkedReferenceInitialized)
					{
						linkInfo.Loader.SetLinks(null);
					}
					if(hasAddedLinks)
					{
						foreach(var addedLink in addedLinks!)
						{
							linkInfo.Loader.AddLink(addedLink);
						}
					}
				}
				else
				{
					// Синхронизируем данные справочников линка
					this.Loader.LoadNext(this.LinkReference.LoadSettings, count: -1);
					linkInfo.SetComplexLinks(this.Loader.GetLinks());
				}

				// Copies are made through CreateComplexLinkHashSet so that source and target sets
				// stay independent; an empty source set leaves the target's set as it was.
				if(this._addedComplexLinks is { Count: > 0 })
				{
					linkInfo._addedComplexLinks = linkInfo.CreateComplexLinkHashSet(this._addedComplexLinks);
				}

				if(this._deletedComplexLinks is { Count: > 0 })
				{
					linkInfo._deletedComplexLinks = linkInfo.CreateComplexLinkHashSet(this._deletedComplexLinks);
				}

				return;
			}

			// Если кин-кин обратная копируем только связи многие ко многим либо документ-папка-асимметричная копируется в документ-копию-симметричная
			// Если нужно копировать с учетом дерева прототипов, то копируем так же гиперссылки на прототипы
			if(this.LinkGroup.LinkType != LinkType.ManyToMany && !this.LinkGroup.IsAsymmetricLink &&
			   (!context.CopyLinkedPrototypes || context.CopySet == null))
			{
				return;
			}

			// Синхронизируем данные справочников линка
			this.Loader.LoadNext(this.LinkReference.LoadSettings, count: -1);

			// Every copied entry is also recorded as added on the target, so saving the copy
			// writes these links as new; the target's list is then replaced with the collected
			// entries.
			var linkedComplexLinks = new List<ComplexHierarchyLink>(this.Loader.CountLoaded);
			foreach(var complexLink in this.Loader.GetLinks())
			{
				// This check repeats the group-level condition, including the prototype-copy case,
				// so the entries of a prototype copy are copied as well.
				if(this.LinkGroup.LinkType != LinkType.ManyToMany && !this.LinkGroup.IsAsymmetricLink &&
				   (!context.CopyLinkedPrototypes || context.CopySet == null))
				{
					continue;
				}

				linkedComplexLinks.Add(complexLink);
				linkInfo._addedComplexLinks ??= linkInfo.CreateComplexLinkHashSet();
				linkInfo._addedComplexLinks.Add(complexLink.Id);
			}

			linkInfo.Loader.SetLinks(linkedComplexLinks);
		}

		/// <summary>
		/// Writes pending additions and then pending deletions under this link group's id; a set
		/// that was never created adds nothing.
		/// </summary>
		internal sealed override void FillReferenceDataObject(ReferenceDataObject dataObject)
		{
			if(this._addedComplexLinks != null)
			{
				this.FillAddedObjects(dataObject, this._addedComplexLinks);
			}

			if(this._deletedComplexLinks != null)
			{
				this.FillDeletedObjects(dataObject, this._deletedComplexLinks);
			}
		}

		internal override void FillComplexHierarchyLinkData(HierarchyLinkData dataObject)
		{
			if(this._addedComplexLinks != null)
			{
				this.FillAddedObjects(dataObject, this._addedComplexLinks);
			}

			if(this._deletedComplexLinks != null)
			{
				this.FillDeletedObjects(dataObject, this._deletedComplexLinks);
			}
		}

		internal void FillAddedObjects(ReferenceDataObject data, HashSet<int> addedComplexLinks)
		{
			foreach(var addedComplexLink in addedComplexLinks)
			{
				data.AddLink(this.LinkGroup.Id, addedComplexLink, false);
			}
		}

		/// <summary>
		/// Same as the overload above, but for hierarchy link data.
		/// </summary>
		internal void FillAddedObjects(HierarchyLinkData dataObject, HashSet<int> addedComplexLinks)
		{
			foreach(var addedComplexLink in addedComplexLinks)
			{
				dataObject.AddLink(this.LinkGroup.Id, addedComplexLink, false);
			}
		}

		internal void FillDeletedObjects(ReferenceDataObject data, HashSet<int> deletedComplexLinks)
		{
			foreach(var deletedComplexLink in deletedComplexLinks)
			{
				data.AddDeletedLink(this.LinkGroup.Id, deletedComplexLink);
			}
		}

		/// <summary>
		/// Same as the overload above, but for hierarchy link data.
		/// </summary>
		internal void FillDeletedObjects(HierarchyLinkData dataObject, HashSet<int> deletedComplexLinks)
		{
			foreach(var deletedComplexLink in deletedComplexLinks)
			{
				dataObject.AddDeletedLink(this.LinkGroup.Id, deletedComplexLink);
			}
		}

		/// <summary>
		/// Only the pending changes are forgotten; the loader's list and the stored contexts stay
		/// as they are.
		/// </summary>
		internal void ResetState()
		{
			this._addedComplexLinks = null;
			this._deletedComplexLinks = null;
		}

		/// <summary>
		/// A null or empty table changes nothing. For each row a non-null context is stored under
		/// the row's SlaveID, so a later row with the same id overwrites an earlier one, and a null
		/// context removes any stored value for that id.
		/// </summary>
		internal void SetContext(DynamicDataTable linksTable)
		{
			if(linksTable == null || linksTable.RowCount == 0)
			{
				return;
			}

			var idColumn = linksTable.Find<int>(LinkSystemFields.SlaveID.EnumToString());
			var contextColumn = linksTable.Find<byte[]>(LinkSystemFields.Context.EnumToString());
			for(var linkIndex = 0; linkIndex < linksTable.RowCount; linkIndex++)
			{
				var linkId = idColumn.GetValue(ref linkIndex);
				var context = contextColumn.GetValue(ref linkIndex);
				if(context != null)
				{
					this._objectContext ??= new Dictionary<int, byte[]>();
					this._objectContext[linkId] = context;
				}
				else
				{
					this._objectContext?.Remove(linkId);
				}
			}
		}

		/// <summary>
		/// Only ids that the loader currently holds are returned, so pending ids without a loaded
		/// entry are left out; null means nothing is pending, the reference has not been created or
		/// nothing is loaded.
		/// </summary>
		internal List<ComplexHierarchyLink>? GetAddedComplexLinks()
		{
			if(this._addedComplexLinks == null ||
			   this._addedComplexLinks.Count == 0 ||
			   !this.IsLinkedReferenceInitialized ||
			   this.Loader.CountLoaded == 0)
			{
				return null;
			}

			return this.Loader.GetLinks()
				.Where(lnk => this._addedComplexLinks.Contains(lnk.Id))
				.ToList();
		}

		/// <summary>
		/// Filters the loader's entries in the same way as GetAddedComplexLinks, but against the
		/// pending deletions.
		/// </summary>
		internal List<ComplexHierarchyLink>? GetDeletedComplexLinks()
		{
			if(this._deletedComplexLinks == null ||
			   this._deletedComplexLinks.Count == 0 ||
			   !this.IsLinkedReferenceInitialized ||
			   this.Loader.CountLoaded == 0)
			{
				return null;
			}

			return this.Loader.GetLinks()
				.Where(lnk => this._deletedComplexLinks.Contains(lnk.Id))
				.ToList();
		}

		internal bool IsLinkDeleted(int linkId)
		{
			if(this._deletedComplexLinks.IsNullOrEmpty())
			{
				return false;
			}

			return this._deletedComplexLinks.Contains(linkId);
		}
		#endregion

		#region Реализация абстрактных методов LinkInfo
		internal override void OnLinkedObjectLoaded(ReferenceObject linkedObject)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region Реализация виртуальных методов LinkInfo
		/// <summary>
		/// Changes are tracked as complex hierarchy link ids, not as reference objects, so both of
		/// these checks answer false.
		/// </summary>
		public override bool IsObjectAdded(ReferenceObject @object)
		{
			return false;
		}

		public override bool IsObjectRemoved(ReferenceObject @object)
		{
			return false;
		}

		internal override List<ReferenceObject> GetAddedObjects()
		{
			throw new NotSupportedException();
		}

		internal override Reference GetReference(ReferenceDataObject dataObject)
		{
			throw new NotSupportedException();
		}

		internal override void ClearKeys()
		{

		}
		#endregion

		#region Context

		/// <summary>
		/// The lookup uses the id of the object's base object and returns null when no context was
		/// stored for it.
		/// </summary>
		public byte[] GetContext(ReferenceObject linkedObject)
		{
			if(!this.IsLinkedObjectIdsLoaded)
			{
				this.Objects.Load();
			}

			return this._objectContext is not null && this._objectContext.TryGetValue(linkedObject._baseObject.Id, out var context)
				? context
				: null;
		}

		#endregion

		#region Закрытые методы
		/// <summary>
		/// Leaves everything in place while changes are pending, so unsaved additions keep their
		/// entries; a full clear also drops the reference so that it is rebuilt later.
		/// </summary>
		internal override void ClearObjects(bool full = true)
		{
			if(this._linkReference == null || this.IsModified)
			{
				return;
			}

			this._linkReference.Objects.Clear();

			if(full)
			{
				this._linkReference = null;
			}
		}
        #endregion

        #region Методы

        /// <summary>
        /// Does not load first; it enumerates whatever the loader currently holds.
        /// </summary>
        public IEnumerator<ComplexHierarchyLink> GetEnumerator()
        {
			return this.Loader.GetLinks().GetEnumerator();
		}

        #endregion

		#region Закрытые поля

		/// <summary>
		/// Ids of entries added since the last reset; null and empty both mean no pending
		/// additions.
		/// </summary>
		private HashSet<int>? _addedComplexLinks;

		/// <summary>
		/// Ids of entries removed since the last reset; an id is never in this set and the added
		/// set at once, because each operation first cancels the opposite record.
		/// </summary>
		private HashSet<int>? _deletedComplexLinks;

		/// <summary>
		/// Context bytes keyed by the linked entry's id, filled by SetContext and read by
		/// GetContext.
		/// </summary>
		private Dictionary<int, byte[]>? _objectContext;

		private Reference? _linkReference;

		#endregion
    }
}
