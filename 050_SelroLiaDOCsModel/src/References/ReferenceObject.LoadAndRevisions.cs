/*
 * Loads parameters and links of a reference object on demand, creates revisions of it, and resets
 * its cached state. Load and LoadAsync first drop every requested relation and checked link that
 * is already loaded. They then take the cheapest path: a plain parameter load, a single to-one
 * link load, or one pass of ObjectsAdditionalParametersLoader over a trimmed copy of the settings.
 * CreateRevision runs CreateRevisionInSaveSet inside a save set, then AfterCreateRevision, each
 * under temporarily held configuration settings. For complex hierarchies, CreateChildrenRevisions
 * and CopyApplicabilityOnCreateRevision fill the two _copiedToRevisionLinks maps, which
 * AfterCreateRevision consumes and always clears, so these must run in that order on the same
 * source object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Statements;
using SelroLia.DOCs.Exceptions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Help;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Mid;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Notifications;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.ProjectManager;
using SelroLia.DOCs.Model.References.Builders;
using SelroLia.DOCs.Model.References.Documents;
using SelroLia.DOCs.Model.References.Documents.ComplexHierarchy;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Revisions;
using SelroLia.DOCs.Model.References.ServiceTicket;
using SelroLia.DOCs.Model.Search.Columns;
using SelroLia.DOCs.Model.Search.Filters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Tools;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using Strings = SelroLia.DOCs.Resources.Strings;
using AnyReferenceLink = SelroLia.DOCs.Model.References.Links.AnyReferenceLink;
using LinkType = SelroLia.DOCs.Model.Structure.LinkType;
using ParameterGroupEvent = SelroLia.DOCs.Model.References.Events.ParameterGroupEvent;

namespace SelroLia.DOCs.Model.References
{
	public partial class ReferenceObject : DesktopObject
	{
		/// <summary>
		/// The settings must have been built for this object's reference's parameter group,
		/// otherwise InvalidOperationException is thrown; an object whose base Id is 0 returns
		/// without loading anything.
		/// </summary>
		public void Load(LoadSettings settings)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			if (settings.MasterGroup != Reference.ParameterGroup)
			{
				throw new InvalidOperationException(nameof(settings));
			}

			if (_baseObject.Id == 0)
			{
				return;
			}

			// A requested to-one relation is kept only if it is flagged to load and known to
			// Links.ToOne. Without a static reference it is kept while the link is not loaded.
			// With one, it is also dropped once the linked object ids are loaded.
			var relations = new List<RelationLoadSettings>(settings.Relations.Count);

			foreach (RelationLoadSettings idSettings in settings.Relations)
			{
				if (idSettings.Load && idSettings.IsLinkToOne)
				{
					OneToOneLink data = Links.ToOne.Find(idSettings.Relation);

					if (data != null)
					{
						if (idSettings.StaticReference == null)
						{
							if (!data.IsLoaded)
							{
								relations.Add(idSettings);
							}
						}
						else if (!data.IsLoaded && !data.IsLinkedObjectIdsLoaded)
						{
							relations.Add(idSettings);
						}
					}
				}
			}

			// Each relation to check is looked up in ToOne, then ToMany, then AnyReference, and
			// the first collection that knows it decides. For example, a ToMany entry whose state
			// is not Loaded is added when it is not a OneToManyLink, but skipped when it is a
			// OneToManyLink whose ids are loaded. Unknown relations are ignored.
			var linksToCheck = new List<ParameterGroup>(settings.RelationsForCheckCount);

			foreach (int relation in settings.RelationsForCheck)
			{
				OneToOneLink data = Links.ToOne.Find(relation);

				if (data != null)
				{
					if (!data.IsLoaded && !data.IsLinkedObjectIdsLoaded)
					{
						linksToCheck.Add(data.LinkGroup);
					}
				}
				else
				{
					OneToManyRelation relationSet = Links.ToMany.Find(relation);

					if (relationSet != null)
					{
						if (relationSet.State != LoadState.Loaded)
						{
							var linkSet = relationSet as OneToManyLink;

							if (linkSet == null || !linkSet.IsLinkedObjectIdsLoaded)
							{
								linksToCheck.Add(relationSet.LinkGroup);
							}
						}
					}
					else
					{
						AnyReferenceLink linkSet = Links.AnyReference.Find(relation);

						if (linkSet != null && linkSet.State != LoadState.Loaded)
						{
							linksToCheck.Add(linkSet.LinkGroup);
						}
					}
				}
			}

			// With no link work left, ParameterValues alone works out which requested parameters
			// still need loading.
			if (relations.Count == 0 && linksToCheck.Count == 0)
			{
				ParameterValues.LoadParameters(settings._parameters);

				return;
			}

			// Each entry's Key is the parameter passed on to the additional loader below.
			var parametersToLoad = ParameterValues.GetParametersToLoad(settings._parameters);

			// Second shortcut: one to-one relation without a static reference and nothing else to
			// do, so the link loads itself. Find cannot miss here because the first loop added the
			// relation only after Find returned it.
			if (parametersToLoad.Count == 0 && linksToCheck.Count == 0 && relations.Count == 1 && relations[0].StaticReference == null)
			{
				Links.ToOne.Find(relations[0].Relation).Load();

				return;
			}

			// Otherwise a copy of the settings is filled with just the missing parameters,
			// relations and links to check, so a single loader pass covers them all.
			LoadSettings additionalSettings = settings.CopyForAdditionalLoader();

			additionalSettings.AddParameters(parametersToLoad.Select(p => p.Key));

			foreach (RelationLoadSettings idSettings in relations)
			{
				additionalSettings.AddRelation(idSettings);
			}

			foreach (ParameterGroup data in linksToCheck)
			{
				additionalSettings.CheckLink(data);
			}

			var loader = new ObjectsAdditionalParametersLoader(this);
			loader.Load(additionalSettings);
		}

		/// <summary>
		/// Uses exactly the same selection rules as Load, awaiting the async variants with the
		/// token; any change to one method must be mirrored in the other.
		/// </summary>
		public async ValueTask LoadAsync(LoadSettings settings, CancellationToken token = default)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			if (settings.MasterGroup != Reference.ParameterGroup)
			{
				throw new InvalidOperationException(nameof(settings));
			}

			if (_baseObject.Id == 0)
			{
				return;
			}

			var relations = new List<RelationLoadSettings>(settings.Relations.Count);

			foreach (RelationLoadSettings idSettings in settings.Relations)
			{
				if (idSettings.Load && idSettings.IsLinkToOne)
				{
					OneToOneLink data = Links.ToOne.Find(idSettings.Relation);

					if (data != null)
					{
						if (idSettings.StaticReference == null)
						{
							if (!data.IsLoaded)
							{
								relations.Add(idSettings);
							}
						}
						else if (!data.IsLoaded && !data.IsLinkedObjectIdsLoaded)
						{
							relations.Add(idSettings);
						}
					}
				}
			}

			var linksToCheck = new List<ParameterGroup>(settings.RelationsForCheckCount);

			foreach (int relation in settings.RelationsForCheck)
			{
				OneToOneLink data = Links.ToOne.Find(relation);

				if (data != null)
				{
					if (!data.IsLoaded && !data.IsLinkedObjectIdsLoaded)
					{
						linksToCheck.Add(data.LinkGroup);
					}
				}
				else
				{
					OneToManyRelation relationSet = Links.ToMany.Find(relation);

					if (relationSet != null)
					{
						if (relationSet.State != LoadState.Loaded)
						{
							var linkSet = relationSet as OneToManyLink;

							if (linkSet == null || !linkSet.IsLinkedObjectIdsLoaded)
							{
								linksToCheck.Add(relationSet.LinkGroup);
							}
						}
					}
					else
					{
						AnyReferenceLink linkSet = Links.AnyReference.Find(relation);

						if (linkSet != null && linkSet.State != LoadState.Loaded)
						{
							linksToCheck.Add(linkSet.LinkGroup);
						}
					}
				}
			}

			if (relations.Count == 0 && linksToCheck.Count == 0)
			{
				await ParameterValues.LoadParametersAsync(settings._parameters, token).ConfigureAwait(false);

				return;
			}

			var parametersToLoad = ParameterValues.GetParametersToLoad(settings._parameters);

			if (parametersToLoad.Count == 0 && linksToCheck.Count == 0 && relations.Count == 1 && relations[0].StaticReference == null)
			{
				await Links.ToOne.Find(relations[0].Relation).LoadAsync(token).ConfigureAwait(false);

				return;
			}

			LoadSettings additionalSettings = settings.CopyForAdditionalLoader();

			additionalSettings.AddParameters(parametersToLoad.Select(p => p.Key));

			foreach (RelationLoadSettings idSettings in relations)
			{
				additionalSettings.AddRelation(idSettings);
			}

			foreach (ParameterGroup data in linksToCheck)
			{
				additionalSettings.CheckLink(data);
			}

			var loader = new ObjectsAdditionalParametersLoader(this);
			await loader.LoadAsync(additionalSettings, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Internal entry point for the virtual hook below, whose base implementation does nothing.
		/// </summary>
		internal void RaiseOnReloadParameters()
		{
			OnReloadParameters();
		}

		protected virtual void OnReloadParameters()
		{
		}

		/// <summary>
		/// Does nothing when the system fields have not been created.
		/// </summary>
		internal void CheckStage()
		{
			_systemFields?.CheckStage();
		}

		/// <summary>
		/// When the reference supports applicability and this object is new, applicability is
		/// deleted for the Guid of every object in the cancelled list, not only for this one.
		/// </summary>
		protected internal virtual void OnSaveSetCancelChanges(List<ReferenceObject> cancelChangesObjects)
		{
			if (Reference.ParameterGroup.SupportsApplicability && IsNew)
			{
				Reference.Connection.References.ProductsApplicability.DeleteApplicability(cancelChangesObjects.Select(o => o.Guid));
			}
		}

		/// <summary>
		/// Links are reset for every hierarchy type, but the cached children are cleared only in a
		/// complex hierarchy.
		/// </summary>
		internal void RefreshOnUndoCheckOut()
		{
			ResetLinks();

			if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				_children?.Clear();
			}
		}

		internal void ClearChildren()
		{
			_children?.Clear();
		}

		internal void ClearParents()
		{
			_parents?.Clear();
		}

		/// <summary>
		/// Clears parameter value states and link state, skipping whichever of the two has not been
		/// created.
		/// </summary>
		internal void ResetState()
		{
			_parameterValues?.ClearStates();
			_links?.ResetState();
		}

		internal void ResetSystemFields()
		{
			_systemFields?.Reset();
		}

		/// <summary>
		/// The base object's ClientViewId is zeroed even when there are no system fields to reset.
		/// </summary>
		internal void ResetClientView()
		{
			_systemFields?.ResetClientView();
			_baseObject.ObjectInfo.ClientViewId = 0;
		}

		/// <summary>
		/// The new stage id and edit date are written straight into the base object info after the
		/// system fields drop their stage data.
		/// </summary>
		internal void ResetStage(int newStageId, DateTime editDate)
		{
			_systemFields?.ResetStage();
			_baseObject.ObjectInfo.StageId = newStageId;
			_baseObject.ObjectInfo.StageEditDate = editDate;
		}

		/// <summary>
		/// Objects of a one-to-many table reference are copied through the table overload of
		/// CreateCopy, which ignores every argument except newClass. Otherwise a null newClass
		/// keeps the current class, and a different class is validated first. Steps run in order:
		/// create instance, set class, copy values, copy links except those in skip, then
		/// AfterInitialize.
		/// </summary>
		protected virtual ReferenceObject CreateCopyImplementation(ClassObject newClass, ReferenceObject parentObject, HashSet<Guid> skip = null, bool loadLinks = true, bool forRevision = false, bool copyLinks = true)
		{
			if (Reference.ParameterGroup.IsTableOneToMany)
			{
				return CreateCopy(newClass, (OneToManyTable)Reference.LinkInfo, null, null, true, false, true);
			}

			if (newClass == null)
			{
				newClass = Class;
			}
			else if (newClass != Class)
			{
				ValidateClassObject(newClass);
			}

			// A parent from another reference is replaced by its copy in this reference, so the
			// new object's parent always belongs to the same reference.
			if (parentObject != null && parentObject.Reference != Reference)
			{
				parentObject = parentObject.CopyTo(Reference, false);
			}

			// A class for which the reference creates no instance is reported as ArgumentException
			// naming that class.
			ReferenceObject copiedObject = Reference.CreateInstanceOfReferenceObject(newClass) ?? throw new ArgumentException(string.Format(Strings.Messages.ClassObjectIsNotSupportedError, newClass), nameof(newClass));
			var copyContext = new CopyReferenceObjectsContext(skip);
			copiedObject.Class = newClass;
			CopyToNew(copiedObject, copyContext, parentObject, forRevision);

			if (copyLinks)
			{
				CopyLinks(copiedObject, copyContext, loadLinks);
			}

			// Objects copied without a parent are initialised under the reference's root.
			copiedObject.AfterInitialize(parentObject ?? Reference.Root, this, true, forRevision, null);
			return copiedObject;
		}

		/// <summary>
		/// This and the next three overloads do no existence check; the Try variants below report a
		/// link that Find cannot locate by returning false.
		/// </summary>
		public IReadOnlyCollection<ComplexHierarchyLink> GetLinkedComplexLinks(Guid linkGuid)
		{
			return Links.ToManyToComplexHierarchy[linkGuid].GetLinkedComplexLinks();
		}

		public IReadOnlyCollection<ComplexHierarchyLink> GetLinkedComplexLinks(ParameterGroup linkGroup)
		{
			return Links.FindToManyToComplexHierarchyLink(linkGroup).GetLinkedComplexLinks();
		}

		public ValueTask<IReadOnlyCollection<ComplexHierarchyLink>> GetLinkedComplexLinksAsync(Guid linkGroup, CancellationToken token = default)
		{
			return Links.ToManyToComplexHierarchy[linkGroup].GetLinkedComplexLinksAsync(token);
		}

		public ValueTask<IReadOnlyCollection<ComplexHierarchyLink>> GetLinkedComplexLinksAsync(ParameterGroup linkGroup, CancellationToken token = default)
		{
			return Links.FindToManyToComplexHierarchyLink(linkGroup).GetLinkedComplexLinksAsync(token);
		}

		/// <summary>
		/// Returns false with a null collection when no to-many link to a complex hierarchy matches
		/// the Guid.
		/// </summary>
		public bool TryLinkedComplexLinks(Guid linkGuid, out IReadOnlyCollection<ComplexHierarchyLink> links)
		{
			OneToManyLinkToComplexHierarchy linkSet = Links.ToManyToComplexHierarchy.Find(linkGuid);

			if (linkSet == null)
			{
				links = null;

				return false;
			}

			links = linkSet.GetLinkedComplexLinks();

			return true;
		}

		public bool TryLinkedComplexLinks(ParameterGroup linkGroup, out IReadOnlyCollection<ComplexHierarchyLink> links)
		{
			OneToManyLinkToComplexHierarchy linkSet = Links.ToManyToComplexHierarchy.Find(linkGroup);

			if (linkSet == null)
			{
				links = null;

				return false;
			}

			links = linkSet.GetLinkedComplexLinks();

			return true;
		}

		/// <summary>
		/// Async form of the Try pattern: (false, null) when the link is not found, otherwise true
		/// and the awaited collection.
		/// </summary>
		public async ValueTask<(bool Contains, IReadOnlyCollection<ComplexHierarchyLink> Links)> TryLinkedComplexLinksAsync(Guid linkGuid, CancellationToken token = default)
		{
			OneToManyLinkToComplexHierarchy linkSet = Links.ToManyToComplexHierarchy.Find(linkGuid);

			if (linkSet == null)
			{
				return (false, default);
			}

			IReadOnlyCollection<ComplexHierarchyLink> links = await linkSet.GetLinkedComplexLinksAsync(token).ConfigureAwait(false);

			return (true, links);
		}

		public async ValueTask<(bool Contains, IReadOnlyCollection<ComplexHierarchyLink> Links)> TryLinkedComplexLinksAsync(ParameterGroup linkGroup, CancellationToken token = default)
		{
			OneToManyLinkToComplexHierarchy linkSet = Links.ToManyToComplexHierarchy.Find(linkGroup);

			if (linkSet == null)
			{
				return (false, default);
			}

			IReadOnlyCollection<ComplexHierarchyLink> links = await linkSet.GetLinkedComplexLinksAsync(token).ConfigureAwait(false);

			return (true, links);
		}

		/// <summary>
		/// Throws when the reference does not support revisions. The copy and all its descendants
		/// are created in one save set, committed by EndChanges. If anything throws while the set
		/// is still changing, its changes are cancelled and the exception is rethrown; the using
		/// disposes the set either way.
		/// </summary>
		public ReferenceObject CreateRevision(RevisionLevelObject revisionLevel = null, ReferenceObject parent = null, bool recursive = true, bool copyApplicability = true)
		{
			ValidateCanCreateRevision(throwOnError: true);

			using var changeSet = new ReferenceObjectSaveSet();

			try
			{
				ReferenceObject revision = null;

				ConfigurationSettings configurationSettings;

				// Creation runs with design context applied. The design context is cleared for
				// complex hierarchies, where design-context links are rebuilt later in
				// AfterCreateRevision.
				if (Reference.ParameterGroup.SupportsConfigurationSettings)
				{
					configurationSettings = new ConfigurationSettings(Reference.ConfigurationSettings);
					configurationSettings.ApplyDate = Reference.ConfigurationSettings.ApplyDate;
					configurationSettings.Date = Reference.ConfigurationSettings.Date;
					configurationSettings.ApplyDesignContext = true;

					configurationSettings.DesignContext = Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex
						? null
						: Reference.ConfigurationSettings.DesignContext;

					configurationSettings.ActiveStructure = Reference.ConfigurationSettings.ActiveStructure;
				}
				else
				{
					configurationSettings = null;
				}

				// A design context is also dropped when the parameter group does not support
				// design contexts.
				if (configurationSettings?.DesignContext != null && !Reference.ParameterGroup.SupportsDesignContexts)
				{
					configurationSettings.DesignContext = null;
				}

				// Both the reference and the applicability reference hold the same settings during
				// creation; when ProductsApplicability is null the inner using receives null,
				// which C# skips on dispose.
				using (Reference.ChangeAndHoldConfigurationSettings(configurationSettings))
				{
					using IDisposable applicabilityConfigurationSettingsScope = Reference.Connection.References.ProductsApplicability?.ChangeAndHoldConfigurationSettings(configurationSettings);

					revision = CreateRevisionInSaveSet(changeSet, revisionLevel, parent, recursive, copyApplicability);
					changeSet.EndChanges();
				}

				// AfterCreateRevision gets a fresh copy of the current settings that does not set
				// ApplyDesignContext or DesignContext, so both keep whatever the copy constructor
				// gives them.
				if (Reference.ParameterGroup.SupportsConfigurationSettings)
				{
					configurationSettings = new ConfigurationSettings(Reference.ConfigurationSettings);
					configurationSettings.ApplyDate = Reference.ConfigurationSettings.ApplyDate;
					configurationSettings.Date = Reference.ConfigurationSettings.Date;
					configurationSettings.ActiveStructure = Reference.ConfigurationSettings.ActiveStructure;
				}
				else
				{
					configurationSettings = null;
				}

				using (Reference.ChangeAndHoldConfigurationSettings(configurationSettings))
				{
					AfterCreateRevision(revision);
				}

				return revision;
			}
			catch
			{
				if (changeSet.Changing)
				{
					changeSet.CancelChanges();
				}

				throw;
			}
		}

		/// <summary>
		/// Returns true only when the parameter group supports revisions; overrides can add further
		/// conditions.
		/// </summary>
		protected virtual bool ValidateCanCreateRevision(bool throwOnError = false)
		{
			if (!Reference.ParameterGroup.SupportsRevisions)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, Reference));
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Builds the revision of this object, adds it to the save set and, if asked, recurses into
		/// children; the caller commits the set.
		/// </summary>
		internal ReferenceObject CreateRevisionInSaveSet(ReferenceObjectSaveSet saveSet, RevisionLevelObject revisionLevel = null, ReferenceObject parent = null, bool recursive = true, bool copyApplicability = true)
		{
			if (saveSet == null)
			{
				throw new ArgumentNullException(nameof(saveSet));
			}

			// Every one-to-many and one-to-one relation that is not asymmetric is left out of the
			// copy. For example, a class with a symmetric one-to-one link A and an asymmetric
			// one-to-many link B skips only A.
			HashSet<Guid> skip = Class.GetRelations().Where(link => (link.LinkType == LinkType.OneToMany || link.LinkType == LinkType.OneToOne) && !link.IsAsymmetricLink).Select(link => link.Guid).ToHashSet();

			Reference.ValidateNewReferenceObject(this, parent, Class);

			// The copy is made with forRevision set and the default loadLinks and copyLinks values
			// of true.
			ReferenceObject revision = CreateCopyImplementation(null, parent, skip, forRevision: true);
			saveSet.Add(revision);

			// The revision joins this object's logical object, with its name derived from this
			// object's revision name and the given level.
			revision.UseAsRevision(SystemFields.LogicalObjectGuid, revisionLevel, _baseObject.RevisionInfo.RevisionName);
			// The virtual hook runs before the macro event, whose context carries the source
			// object and the revision level.
			OnCreateRevision(revision, revisionLevel, saveSet);
			var context = new MacroContext(revision);
			context[nameof(MacroEvents.SourceObject)] = this;
			context[nameof(MacroEvents.RevisionLevel)] = revisionLevel;
			Reference.ParameterGroup.EventHandlers?.RaiseEvent(ParameterGroupEvent.ReferenceObjectCreateRevision, context, Reference);

			// In a complex hierarchy the object's own applicability is not copied here;
			// applicability is copied per hierarchy link in CreateChildrenRevisions instead.
			if (copyApplicability && Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
			{
				CopyApplicabilityOnCreateRevision(Guid, revision);
			}

			if (recursive)
			{
				CreateChildrenRevisions(revision, revisionLevel, saveSet);
			}

			return revision;
		}

		protected virtual void OnCreateRevision(ReferenceObject revision, RevisionLevelObject revisionLevel, ReferenceObjectSaveSet saveSet)
		{
		}

		/// <summary>
		/// Complex hierarchy: every hierarchy link is copied under the revision, skipping ended
		/// links when activity dates are supported, and each source link id is mapped to its copy.
		/// Simple hierarchy: every child not deleted in a design context gets its own revision
		/// under the new one. Other hierarchy types create nothing.
		/// </summary>
		protected virtual void CreateChildrenRevisions(ReferenceObject revision, RevisionLevelObject revisionLevel, ReferenceObjectSaveSet saveSet)
		{
			if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				// Both maps are created anew on each call, and AfterCreateRevision is the only
				// place they are cleared.
				_copiedToRevisionLinks = new Dictionary<int, ComplexHierarchyLink>();
				_copiedToRevisionLinksApplicability = new Dictionary<int, IntervalReferenceObject>();

				foreach (ComplexHierarchyLink link in Reference.CreateReferenceObjectCollection(this).GetHierarchyLinks())
				{
					if (Reference.ParameterGroup.SupportsActivityDates && link.EndDate.HasValue)
					{
						continue;
					}

					ComplexHierarchyLink copy = link.CreateCopyInternal();
					copy.ParentObject = revision;
					copy.EndChanges();

					_copiedToRevisionLinks.Add(link.Id, copy);

					CopyApplicabilityOnCreateRevision(link.Guid, copy);
				}
			}
			else if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
			{
				foreach (ReferenceObject child in Children)
				{
					if (child.SystemFields.DeletedInDesignContext)
					{
						continue;
					}

					child.CreateRevisionInSaveSet(saveSet, revisionLevel, revision);
				}
			}
		}

		/// <summary>
		/// Returns at once when no complex links were recorded, and only clears the link map when
		/// applicability is unsupported. Otherwise UseConfigurationSettings is forced to true and
		/// restored in finally, which also clears both maps.
		/// </summary>
		protected virtual void AfterCreateRevision(ReferenceObject revision)
		{
			if (_copiedToRevisionLinks == null)
			{
				return;
			}

			if (Reference.ParameterGroup.SupportsApplicability == false)
			{
				_copiedToRevisionLinks = null;

				return;
			}

			bool useConfigurationSettings = Reference.LoadSettings.UseConfigurationSettings;

			Reference.LoadSettings.UseConfigurationSettings = true;

			try
			{
				foreach (ComplexHierarchyLink link in Reference.CreateReferenceObjectCollection(this).GetHierarchyLinks().Where(l => l.EndDate == null))
				{
					// A link with design context 0 already has a copy on the revision, so only its
					// design-context applicability records need copying.
					if (link.DesignContextId == 0)
					{
						// Links loaded now that were not copied during creation are skipped.
						if (!_copiedToRevisionLinks.TryGetValue(link.Id, out ComplexHierarchyLink revisionLink))
						{
							continue;
						}

						List<IntervalReferenceObject> applicability = Reference.Connection.References.ProductsApplicability.GetApplicability(new[] { link.Guid });

						// When every applicability record belongs to design context 0, this link
						// has nothing left to copy.
						if (applicability.All(a => a.SystemFields.DesignContextId == 0))
						{
							continue;
						}

						foreach (IntervalReferenceObject ia in applicability)
						{
							if (ia.SystemFields.DesignContextId == 0)
							{
								continue;
							}

							IntervalReferenceObject copy = (IntervalReferenceObject)ia.CreateCopy();
							copy.SystemFields.DeletedInDesignContext = ia.SystemFields.DeletedInDesignContext;
							copy.ObjectGuid.Value = revisionLink.Guid;
							copy.LinkedObjectID.Value = revisionLink.Id;

							// A record that overrides another is pointed at the copy of that
							// original, taken from the map CopyApplicabilityOnCreateRevision
							// filled; the Dictionary indexer throws KeyNotFoundException if that
							// original was not copied.
							if (ia.SystemFields.OriginalId > 0)
							{
								copy.SystemFields.OriginalId = _copiedToRevisionLinksApplicability[ia.SystemFields.OriginalId].Id;
							}

							copy.EndChanges();
						}
					}
					else
					{
						// A link that exists only in a design context becomes a new child link on
						// the revision with copied parameters. Its OriginalId is redirected to the
						// revision's copy of the overridden link, or 0 when there is none.
						ComplexHierarchyLink revisionLink = revision.CreateChildLink(link.ChildObject);
						revisionLink.UpdateFromLink(link, copyParameters: true);
						int originalId = _copiedToRevisionLinks.TryGetValue(link.OriginalId, out ComplexHierarchyLink originalLink) ? originalLink.Id : 0;

						// A deletion mark whose original was not copied has nothing to delete in
						// the revision, so the new link is discarded.
						if (link.DeletedInDesignContext && originalId == 0)
						{
							revisionLink.CancelChanges();
						}
						else
						{
							revisionLink.OriginalId = originalId;
							revisionLink.DeletedInDesignContext = link.DeletedInDesignContext;
							revisionLink.DesignContextId = link.DesignContextId;
							revisionLink.EndChanges();
						}
					}
				}
			}
			finally
			{
				_copiedToRevisionLinks = null;
				_copiedToRevisionLinksApplicability = null;
				Reference.LoadSettings.UseConfigurationSettings = useConfigurationSettings;
			}
		}

		/// <summary>
		/// Each applicability record of the source Guid is copied with its records onto the target
		/// object's Guid and Id. Outside complex hierarchies, records deleted in a design context
		/// are skipped. In a complex hierarchy they are kept and mapped by source id, which
		/// requires the map that CreateChildrenRevisions creates.
		/// </summary>
		private void CopyApplicabilityOnCreateRevision(Guid sourceGuid, DesktopObject desktopObject)
		{
			if (Reference.ParameterGroup.SupportsApplicability == false)
			{
				return;
			}

			List<IntervalReferenceObject> applicability = Reference.Connection.References.ProductsApplicability.GetApplicability(new[] { sourceGuid });

			foreach (IntervalReferenceObject ia in applicability)
			{
				if (ia.SystemFields.DeletedInDesignContext && Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
				{
					continue;
				}

				IntervalReferenceObject copy = (IntervalReferenceObject)ia.CreateCopy();
				copy.SystemFields.DeletedInDesignContext = ia.SystemFields.DeletedInDesignContext;
				copy.ObjectGuid.Value = desktopObject.Guid;
				copy.LinkedObjectID.Value = desktopObject.Id;
				copy.CopyRecordsFrom(ia);
				copy.EndChanges();

				if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
				{
					_copiedToRevisionLinksApplicability.Add(ia.Id, copy);
				}
			}
		}

		/// <summary>
		/// Uses no revision level and an empty source revision name when deriving the new name.
		/// </summary>
		public bool UseAsRevision(Guid logicalObjectGuid, bool throwOnError = false)
		{
			return UseAsRevision(logicalObjectGuid, null, string.Empty, throwOnError);
		}

		/// <summary>
		/// ValidateChanging runs first. The new name is derived before the membership check, and a
		/// null name yields false or ArgumentNullException. An object already in the given logical
		/// object is left unchanged and returns false.
		/// </summary>
		private bool UseAsRevision(Guid logicalObjectGuid, RevisionLevelObject revisionLevel, string sourceRevisionName, bool throwOnError = false)
		{
			ValidateChanging();

			if (!Reference.ParameterGroup.SupportsRevisions)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, Reference));
				}

				return false;
			}

			string newRevisionName = GetNewRevisionName(logicalObjectGuid, sourceRevisionName, revisionLevel, out string newRevisionIndex);

			if (newRevisionName == null)
			{
				if (throwOnError)
				{
					throw new ArgumentNullException("revisionName");
				}

				return false;
			}

			if (SystemFields.LogicalObjectGuid == logicalObjectGuid)
			{
				return false;
			}

			SystemFields.ResetRevisionData(logicalObjectGuid, newRevisionName, sourceRevisionName, newRevisionIndex);

			return true;
		}

		/// <summary>
		/// A fresh Guid can never equal the current logical object Guid, so UseAsRevision cannot
		/// stop at its membership check; the hook runs after the revision data is reset.
		/// </summary>
		public bool UseAsNewLogicalObject(bool throwOnError = false)
		{
			if (!Reference.ParameterGroup.SupportsRevisions)
			{
				if (throwOnError)
				{
					throw new InvalidOperationException(string.Format(Strings.Messages.ReferenceNotSupportRevisionsError, Reference));
				}

				return false;
			}

			UseAsRevision(Guid.NewGuid(), throwOnError);

			OnUseAsNewLogicalObject(throwOnError);

			return true;
		}

		protected internal virtual void OnUseAsNewLogicalObject(bool throwOnError = false)
		{
		}
	}
}
