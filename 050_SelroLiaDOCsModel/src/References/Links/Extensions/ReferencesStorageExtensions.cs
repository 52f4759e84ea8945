/*
 * Extension methods that read, set, add and remove the objects a DesktopObject reaches through its
 * links, taking the target Reference from a ReferencesStorage. Overloads taking a Guid or a
 * ParameterGroup find the link or relation on the object and forward to overloads on the link
 * itself (OneToOneLink, OneToManyLink or AnyReferenceLink). Those overloads fetch the slave
 * group's reference from the storage, or pass a storage lookup by id, and call the link's
 * WithNoCopy methods. The add and set paths can first pass new objects through the storage's
 * Append methods, so the link receives what Append returns. Further helpers walk a LoadSettings
 * relation tree to attach storage-backed static references, and find the storage or an independent
 * reference behind a Reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Localization;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Links.Extensions
{
	public static class ReferencesStorageExtensions
	{
		/// <summary>
		/// Resolves the one-to-one link by Guid; a missing link throws ArgumentException instead of
		/// returning null, unlike TryGetLinkedObject.
		/// </summary>
		public static ReferenceObject GetLinkedObject(this DesktopObject desktopObject, Guid linkGuid, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, bool onlyLoadedData = false)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			OneToOneLink toOneLink = desktopObject.FindToOneLink(linkGuid)
				?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGuid), nameof(linkGuid));

			return GetLinkedObject(toOneLink, storage, loadSettings, onlyLoadedData);
		}

		/// <summary>
		/// Same as the Guid overload but finds the one-to-one link by its ParameterGroup; a missing
		/// link throws ArgumentException.
		/// </summary>
		public static ReferenceObject GetLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, bool onlyLoadedData = false)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			OneToOneLink toOneLink = desktopObject.FindToOneLink(linkGroup)
				?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

			return GetLinkedObject(toOneLink, storage, loadSettings, onlyLoadedData);
		}

		/// <summary>
		/// Storage is checked before the link, so a null storage throws even when the link would be
		/// empty.
		/// </summary>
		public static ReferenceObject GetLinkedObject(this OneToOneLink link, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, bool onlyLoadedData = false)
		{
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			// An empty link returns null without querying the storage at all.
			if (link.IsEmptyLinkedObjectsId)
				return null;

			// The link's slave group id selects which reference in the storage the linked object
			// is read from.
			Reference reference = storage.Get(link.LinkGroup.SlaveGroupId, true);
			return link.GetObjectFromReference(reference, loadSettings, onlyLoadedData);
		}

		/// <summary>
		/// Unlike GetLinkedObject, a missing link does not throw: the null from FindToOneLink is
		/// passed on and turns into a false result.
		/// </summary>
		public static bool TryGetLinkedObject(this DesktopObject desktopObject, Guid linkGuid, out ReferenceObject linkedObject, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, bool onlyLoadedData = false)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			OneToOneLink toOneLink = desktopObject.FindToOneLink(linkGuid);

			return TryGetLinkedObject(toOneLink, out linkedObject, storage, loadSettings, onlyLoadedData);
		}

		/// <summary>
		/// Result contract: false only when the link is null; true with a null linkedObject when
		/// the link holds no id; true with the object read from the slave group's reference
		/// otherwise. Callers must still check linkedObject for null after true. A null storage
		/// throws before any of this.
		/// </summary>
		public static bool TryGetLinkedObject(this OneToOneLink link, out ReferenceObject linkedObject, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, bool onlyLoadedData = false)
		{
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));

			if (link == null)
			{
				linkedObject = null;
				return false;
			}

			if (link.IsEmptyLinkedObjectsId)
			{
				linkedObject = null;
				return true;
			}

			Reference reference = storage.Get(link.LinkGroup.SlaveGroupId, true);
			linkedObject = link.GetObjectFromReference(reference, loadSettings, onlyLoadedData);
			return true;
		}

		/// <summary>
		/// The Guid must name a relation on the object, otherwise ArgumentException; the core
		/// reader then runs with throwOnError left at true.
		/// </summary>
		public static List<ReferenceObject> GetLinkedObjects(this DesktopObject desktopObject, Guid linkGuid, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, bool onlyLoadedData = false)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid)
				?? throw new ArgumentException(string.Format(Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));

			return GetLinkedObjectsCore(desktopObject, linkGroup, storage, loadSettings, onlyLoadedData);
		}

		/// <summary>
		/// A null linkGroup is not checked here; the core reader throws ArgumentNullException for
		/// it because throwOnError defaults to true.
		/// </summary>
		public static List<ReferenceObject> GetLinkedObjects(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, bool onlyLoadedData = false)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return GetLinkedObjectsCore(desktopObject, linkGroup, storage, loadSettings, onlyLoadedData);
		}

		/// <summary>
		/// Only a missing relation is handled here; the core reader runs with throwOnError false,
		/// so an unsupported link type or a missing link instance also yields false with null
		/// objects. An empty link yields true with an empty list. A null storage still throws.
		/// </summary>
		public static bool TryGetLinkedObjects(this DesktopObject desktopObject, Guid linkGuid, out List<ReferenceObject> objects, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, bool onlyLoadedData = false)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid);

			if (linkGroup == null)
			{
				objects = null;
				return false;
			}

			objects = GetLinkedObjectsCore(desktopObject, linkGroup, storage, loadSettings, onlyLoadedData, false);
			return objects != null;
		}

		/// <summary>
		/// Shared reader for to-many style relations. The switch sorts link types into three paths:
		/// OneToMany and ManyToMany go straight to the relation lookup below, AnyReference is
		/// served entirely inside its case, and any other type continues only for table one-to-many
		/// groups. throwOnError chooses between an exception and a null result for each failure,
		/// but a null storage always throws.
		/// </summary>
		private static List<ReferenceObject> GetLinkedObjectsCore(DesktopObject desktopObject, ParameterGroup linkGroup, ReferencesStorage storage, StaticReferenceLoadSettings loadSettings, bool onlyLoadedData, bool throwOnError = true)
		{
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));
			if (linkGroup == null)
			{
				if (throwOnError)
					throw new ArgumentNullException(nameof(linkGroup));

				return null;
			}

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
					break;
				case LinkType.AnyReference:
				{
					// AnyReference links are looked up in their own collection on
					// desktopObject.Links instead of through FindToManyRelation.
					AnyReferenceLink anyReferenceLink = desktopObject.Links.AnyReference.Find(linkGroup);

					if (anyReferenceLink == null)
					{
						if (throwOnError)
						{
							throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));
						}

						return null;
					}

					// An empty link gives a new empty list rather than null, so the Try variant
					// reports success for it.
					if (anyReferenceLink.IsEmptyLinkedObjectsId)
					{
						return new List<ReferenceObject>();
					}

					// The link gets a lookup by id instead of a single reference, because the
					// storage is asked for a reference per id the link resolves.
					return anyReferenceLink.GetObjectsFromReference(id => storage.Get(id, true), loadSettings);
				}
				default:
				{
					// Link types other than the three named ones are accepted only when the group
					// is a table one-to-many; those join the OneToMany path below.
					if (!linkGroup.IsTableOneToMany)
					{
						if (throwOnError)
						{
							throw new ArgumentException(string.Format(Strings.Messages.RelationIsNotOneToManyError, linkGroup), nameof(linkGroup));
						}

						return null;
					}

					break;
				}
			}

			// Reached for OneToMany, ManyToMany and table one-to-many groups.
			OneToManyRelation toManyLink = desktopObject.FindToManyRelation(linkGroup);

			if (toManyLink == null)
			{
				if (throwOnError)
					throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

				return null;
			}

			// A fresh empty list is returned for an empty relation, so callers can add to it
			// without touching the relation.
			if (toManyLink.IsEmptyLinkedObjects)
				return new List<ReferenceObject>();

			// A OneToManyLink reads its objects through the slave group's reference from the
			// storage; any other OneToManyRelation loads its own Objects collection and is copied
			// into a new list, so changing the returned list does not change the relation.
			if (toManyLink is OneToManyLink oneToManyLink)
			{
				Reference reference = storage.Get(toManyLink.LinkGroup.SlaveGroupId, true);
				return oneToManyLink.GetObjectsFromReference(reference, loadSettings, onlyLoadedData);
			}

			toManyLink.Objects.Load();
			return new List<ReferenceObject>(toManyLink);
		}

		/// <summary>
		/// Resolves the one-to-one link by Guid and throws ArgumentException when the object has
		/// none.
		/// </summary>
		public static ReferenceObject SetLinkedObject(this DesktopObject desktopObject, Guid linkGuid, ReferenceObject newLinkedObject, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			OneToOneLink toOneLink = desktopObject.FindToOneLink(linkGuid)
				?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGuid), nameof(linkGuid));

			return SetLinkedObject(toOneLink, newLinkedObject, storage, appendInStorage);
		}

		/// <summary>
		/// Resolves the one-to-one link by group and throws ArgumentException when the object has
		/// none.
		/// </summary>
		public static ReferenceObject SetLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferenceObject newLinkedObject, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			OneToOneLink toOneLink = desktopObject.FindToOneLink(linkGroup)
				?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

			return SetLinkedObject(toOneLink, newLinkedObject, storage, appendInStorage);
		}

		/// <summary>
		/// With appendInStorage set, the link receives what storage.Append returns rather than the
		/// argument, so callers should use the return value of SetLinkedObjectWithNoCopy. A null
		/// newLinkedObject skips Append and is handed to the link unchanged, together with the
		/// slave group's reference.
		/// </summary>
		public static ReferenceObject SetLinkedObject(this OneToOneLink link, ReferenceObject newLinkedObject, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			if (appendInStorage && newLinkedObject != null)
				newLinkedObject = storage.Append(newLinkedObject, true, false);

			Reference reference = storage.Get(link.LinkGroup.SlaveGroupId, true);
			return link.SetLinkedObjectWithNoCopy(newLinkedObject, reference);
		}

		/// <summary>
		/// A null object returns null before the relation lookup, so an unknown Guid throws only
		/// when there is something to add.
		/// </summary>
		public static ReferenceObject AddLinkedObject(this DesktopObject desktopObject, Guid linkGuid, ReferenceObject newLinkedObject, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			if (newLinkedObject == null)
				return null;

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid)
				?? throw new ArgumentException(string.Format(Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));

			return AddLinkedObject(desktopObject, linkGroup, newLinkedObject, storage, appendInStorage);
		}

		/// <summary>
		/// Dispatches by link type: OneToMany and ManyToMany require the found relation to be a
		/// OneToManyLink, else ArgumentException; AnyReference uses the indexer on
		/// Links.AnyReference; every other type falls out of the switch and throws.
		/// </summary>
		public static ReferenceObject AddLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferenceObject newLinkedObject, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));
			if (linkGroup == null)
				throw new ArgumentNullException(nameof(linkGroup));

			if (newLinkedObject == null)
				return null;

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
				{
					OneToManyLink link = desktopObject.FindToManyRelation(linkGroup) as OneToManyLink
						?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

					return AddLinkedObject(link, newLinkedObject, storage, appendInStorage);
				}
				case LinkType.AnyReference:
				{
					return AddLinkedObject(desktopObject.Links.AnyReference[linkGroup], newLinkedObject, storage, appendInStorage);
				}
				default:
					break;
			}

			throw new ArgumentException(string.Format(Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
		}

		/// <summary>
		/// A null object returns null without calling Append. Append runs before
		/// AddLinkedObjectWithNoCopy, so the instance Append returns is the one that gets linked.
		/// </summary>
		public static ReferenceObject AddLinkedObject(this OneToManyLink link, ReferenceObject newLinkedObject, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));

			if (newLinkedObject == null)
				return null;

			if (appendInStorage && newLinkedObject != null)
				newLinkedObject = storage.Append(newLinkedObject, true, false);

			return link.AddLinkedObjectWithNoCopy(newLinkedObject);
		}

		/// <summary>
		/// Same order as the OneToManyLink overload, but the link receives a storage lookup by id
		/// instead of one reference.
		/// </summary>
		public static ReferenceObject AddLinkedObject(this AnyReferenceLink link, ReferenceObject newLinkedObject, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));

			if (newLinkedObject == null)
				return null;

			if (appendInStorage && newLinkedObject != null)
				newLinkedObject = storage.Append(newLinkedObject, true, false);

			return link.AddLinkedObjectWithNoCopy(newLinkedObject, id => storage.Get(id, true));
		}

		/// <summary>
		/// Unlike the single-object overload there is no early return on null; a null collection
		/// reaches AddLinkedObjects, which throws ArgumentNullException.
		/// </summary>
		public static List<ReferenceObject> AddLinkedObject(this DesktopObject desktopObject, Guid linkGuid, ICollection<ReferenceObject> newLinkedObjects, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid)
				?? throw new ArgumentException(string.Format(Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));

			return AddLinkedObject(desktopObject, linkGroup, newLinkedObjects, storage, appendInStorage);
		}

		/// <summary>
		/// Same type dispatch as the single-object overload, forwarding to the collection variants.
		/// </summary>
		public static List<ReferenceObject> AddLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, ICollection<ReferenceObject> newLinkedObjects, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));
			if (linkGroup == null)
				throw new ArgumentNullException(nameof(linkGroup));

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
				{
					OneToManyLink link = desktopObject.FindToManyRelation(linkGroup) as OneToManyLink
						?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

					return AddLinkedObjects(link, newLinkedObjects, storage, appendInStorage);
				}
				case LinkType.AnyReference:
				{
					return AddLinkedObjects(desktopObject.Links.AnyReference[linkGroup], newLinkedObjects, storage, appendInStorage);
				}
				default:
					break;
			}

			throw new ArgumentException(string.Format(Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
		}

		/// <summary>
		/// Same dispatch for an IReadOnlyCollection, which ends up in the AppendReadOnly-based
		/// variants.
		/// </summary>
		public static List<ReferenceObject> AddLinkedObjectReadOnly(this DesktopObject desktopObject, ParameterGroup linkGroup, IReadOnlyCollection<ReferenceObject> newLinkedObjects, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));
			if (linkGroup == null)
				throw new ArgumentNullException(nameof(linkGroup));

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
				{
					OneToManyLink link = desktopObject.FindToManyRelation(linkGroup) as OneToManyLink
						?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

					return AddLinkedObjectsReadOnly(link, newLinkedObjects, storage, appendInStorage);
				}
				case LinkType.AnyReference:
				{
					return AddLinkedObjectsReadOnly(desktopObject.Links.AnyReference[linkGroup], newLinkedObjects, storage, appendInStorage);
				}
				default:
					break;
			}

			throw new ArgumentException(string.Format(Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
		}

		/// <summary>
		/// The whole collection goes through one storage.Append call before the link adds it, and
		/// the link's own result list is returned.
		/// </summary>
		public static List<ReferenceObject> AddLinkedObjects(this OneToManyLink link, ICollection<ReferenceObject> newLinkedObjects, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));
			if (newLinkedObjects == null)
				throw new ArgumentNullException(nameof(newLinkedObjects));

			if (appendInStorage)
				newLinkedObjects = storage.Append(newLinkedObjects, false);

			return link.AddLinkedObjectsWithNoCopy(newLinkedObjects);
		}

		public static List<ReferenceObject> AddLinkedObjectsReadOnly(this OneToManyLink link, IReadOnlyCollection<ReferenceObject> newLinkedObjects, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));
			if (newLinkedObjects == null)
				throw new ArgumentNullException(nameof(newLinkedObjects));

			// AppendReadOnly receives true where the ICollection variant passes false to Append,
			// so the two variants are not interchangeable with respect to that storage flag.
			if (appendInStorage)
				newLinkedObjects = storage.AppendReadOnly(newLinkedObjects, true);

			return link.AddLinkedObjectsWithNoCopy(newLinkedObjects);
		}

		/// <summary>
		/// Objects are added one at a time, and the result keeps only those for which
		/// AddLinkedObjectWithNoCopy returned non-null; for example three inputs where one add
		/// returns null give a list of two. Capacity is preset to the input count.
		/// </summary>
		public static List<ReferenceObject> AddLinkedObjects(this AnyReferenceLink link, ICollection<ReferenceObject> newLinkedObjects, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));
			if (newLinkedObjects == null)
				throw new ArgumentNullException(nameof(newLinkedObjects));

			if (appendInStorage)
				newLinkedObjects = storage.Append(newLinkedObjects, false);

			var result = new List<ReferenceObject>(newLinkedObjects.Count);

			foreach (ReferenceObject linkedObject in newLinkedObjects)
			{
				ReferenceObject addedObject = link.AddLinkedObjectWithNoCopy(linkedObject, id => storage.Get(id, true));
				if (addedObject != null)
					result.Add(addedObject);
			}

			return result;
		}

		/// <summary>
		/// Same per-object loop as the ICollection variant, with the input first passed through
		/// AppendReadOnly.
		/// </summary>
		public static List<ReferenceObject> AddLinkedObjectsReadOnly(this AnyReferenceLink link, IReadOnlyCollection<ReferenceObject> newLinkedObjects, ReferencesStorage storage, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));
			if (newLinkedObjects == null)
				throw new ArgumentNullException(nameof(newLinkedObjects));

			if (appendInStorage)
				newLinkedObjects = storage.AppendReadOnly(newLinkedObjects, true);

			var result = new List<ReferenceObject>(newLinkedObjects.Count);

			foreach (ReferenceObject linkedObject in newLinkedObjects)
			{
				ReferenceObject addedObject = link.AddLinkedObjectWithNoCopy(linkedObject, id => storage.Get(id, true));
				if (addedObject != null)
					result.Add(addedObject);
			}

			return result;
		}

		/// <summary>
		/// The relation lookup runs before the null check in the other overload, so an unknown Guid
		/// throws even when linkedObject is null.
		/// </summary>
		public static bool RemoveLinkedObject(this DesktopObject desktopObject, Guid linkGuid, ReferenceObject linkedObject, ReferencesStorage storage)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid)
				?? throw new ArgumentException(string.Format(Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));

			return RemoveLinkedObject(desktopObject, linkGroup, linkedObject, storage);
		}

		/// <summary>
		/// A null linkedObject returns false before any lookup. The result is whatever the link's
		/// remove reports. Storage is checked for every type although only the AnyReference path
		/// uses it.
		/// </summary>
		public static bool RemoveLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferenceObject linkedObject, ReferencesStorage storage)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));

			if (linkedObject == null)
				return false;

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
				{
					OneToManyLink link = desktopObject.FindToManyRelation(linkGroup) as OneToManyLink
						?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

					return link.RemoveLinkedObjectWithNoCopy(linkedObject);
				}
				case LinkType.AnyReference:
				{
					return desktopObject.Links.AnyReference[linkGroup].RemoveLinkedObjectWithNoCopy(linkedObject, id => storage.Get(id, true));
				}
				default:
					break;
			}

			throw new ArgumentException(string.Format(Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
		}

		/// <summary>
		/// Throws ArgumentException when the Guid names no relation, then dispatches by the found
		/// group.
		/// </summary>
		public static void RemoveAllLinkedObjects(this DesktopObject desktopObject, Guid linkGuid, ReferencesStorage storage)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid)
				?? throw new ArgumentException(string.Format(Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));

			RemoveAllLinkedObjects(desktopObject, linkGroup, storage);
		}

		/// <summary>
		/// Unlike the add and remove dispatchers, an unsupported link type throws inside the
		/// switch's default case.
		/// </summary>
		public static void RemoveAllLinkedObjects(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferencesStorage storage)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));
			if (linkGroup == null)
				throw new ArgumentNullException(nameof(linkGroup));

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
				{
					OneToManyLink link = desktopObject.FindToManyRelation(linkGroup) as OneToManyLink
						?? throw new ArgumentException(string.Format(Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

					RemoveAllLinkedObjects(link, storage);
					break;
				}
				case LinkType.AnyReference:
				{
					RemoveAllLinkedObjects(desktopObject.Links.AnyReference[linkGroup], storage);
					break;
				}
				default:
					throw new ArgumentException(string.Format(Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
			}
		}

		/// <summary>
		/// Clears the link against the reference of its slave group taken from the storage.
		/// </summary>
		public static void RemoveAllLinkedObjects(this OneToManyLink link, ReferencesStorage storage)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));

			Reference reference = storage.Get(link.LinkGroup.SlaveGroupId, true);
			link.RemoveAllWithNoCopy(reference);
		}

		/// <summary>
		/// AnyReference links are cleared with a lookup by id, as in the add and remove paths.
		/// </summary>
		public static void RemoveAllLinkedObjects(this AnyReferenceLink link, ReferencesStorage storage)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));
			if (storage == null)
				throw new ArgumentNullException(nameof(storage));

			link.RemoveAllWithNoCopy(id => storage.Get(id, true));
		}

		/// <summary>
		/// Walks the relation settings tree depth first: SetStaticReferencesCore configures a node
		/// and returns whether to descend into its child relations. A null storage makes the whole
		/// call a no-op.
		/// </summary>
		public static void SetStaticReferences(this LoadSettings settings, ReferencesStorage storage, StaticReferenceLoadSettings? loadSettings = null, bool useRootConfigurationSettings = false)
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));
			if (storage == null)
				return;

			foreach (RelationLoadSettings relationSettings in settings.Relations)
			{
				if (SetStaticReferencesCore(relationSettings, storage, loadSettings, useRootConfigurationSettings))
				{
					SetStaticReferences(relationSettings, storage, loadSettings, useRootConfigurationSettings);
				}
			}
		}

		/// <summary>
		/// A relation whose Guid is in ignoreLinks is not configured itself, because the ||
		/// short-circuits before the core call, but its children are still visited.
		/// </summary>
		public static void SetStaticReferences(this LoadSettings settings, ReferencesStorage storage, ICollection<Guid> ignoreLinks, StaticReferenceLoadSettings? loadSettings = null, bool useRootConfigurationSettings = false)
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			foreach (RelationLoadSettings relationSettings in settings.Relations)
			{
				if (ignoreLinks.Contains(relationSettings.Relation.Guid)
					|| SetStaticReferencesCore(relationSettings, storage, loadSettings, useRootConfigurationSettings))
				{
					SetStaticReferences(relationSettings, storage, ignoreLinks, loadSettings, useRootConfigurationSettings);
				}
			}
		}

		/// <summary>
		/// Returns true to descend into child relations and false to stop. The four settings types
		/// listed are left untouched but still descended into; for every other node a supplied
		/// loadSettings overwrites StaticReferenceSettings.
		/// </summary>
		private static bool SetStaticReferencesCore(RelationLoadSettings settings, ReferencesStorage storage, StaticReferenceLoadSettings? loadSettings, bool useRootConfigurationSettings)
		{
			if (settings is LinkedObjectLoadSettings || settings is ApplicabilityRelationLoadSettings || settings is StartProductRelationLoadSettings || settings is EndProductRelationLoadSettings)
				return true;

			if (loadSettings.HasValue)
				settings.StaticReferenceSettings = loadSettings.Value;

			ParameterGroup masterGroup = settings.MasterGroup;

			// Without a master group the relation gets a factory that fetches the reference from
			// the storage by id when loading runs, and descent stops here, so this walk does not
			// configure children of such a relation.
			if (masterGroup == null)
			{
				settings.StaticReferenceFunc = referenceId =>
				{
					Reference reference = storage.Get(referenceId, true);

					// The lambda captures settings, so ConfigurationSettings is read when the
					// factory runs, not when it is assigned.
					if (useRootConfigurationSettings && settings.ConfigurationSettings != null)
					{
						reference.ConfigurationSettings = settings.ConfigurationSettings;
					}

					return reference;
				};

				// ForbidFullLoading is OR-ed in, keeping any other flags, and only when the
				// storage is not empty.
				if (!storage.IsEmpty)
				{
					settings.StaticReferenceSettings |= StaticReferenceLoadSettings.ForbidFullLoading;
				}

				return false;
			}

			// A reference master group gets one static reference fetched now; a master group that
			// is not a reference gets nothing set, but descent continues.
			if (masterGroup.IsReference)
			{
				settings.StaticReference = storage.Get(masterGroup.ReferenceInfo, true);

				if (useRootConfigurationSettings && settings.ConfigurationSettings != null)
				{
					settings.StaticReference.ConfigurationSettings = settings.ConfigurationSettings;
				}
			}

			return true;
		}

		/// <summary>
		/// True only when every relation yielded by flattening the tree has a static reference or a
		/// factory; All returns true for an empty sequence, so settings without relations report
		/// true.
		/// </summary>
		public static bool ContainsStaticReferenceInAllRelations(this LoadSettings settings)
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

            return settings.Relations
                .FlattenMany(x => x.Relations)
                .ToArray()
                .All(x => x.StaticReferenceFunc != null || x.StaticReference != null);
        }

		/// <summary>
		/// Prefers the reference's own storage, then the storage of the root master object's
		/// reference from its link info; null when the reference has neither storage nor link info.
		/// </summary>
		public static ReferencesStorage FindStorageInReference(this Reference reference)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			if (reference.Storage != null)
				return reference.Storage;

			return reference.LinkInfo?.RootMasterObject.Reference.Storage;
		}

		/// <summary>
		/// A reference without link info is returned as it is. Outside prototype mode, with a root
		/// storage available, the storage result is returned as is, and a null from it or from the
		/// type cast is not retried through the catalog. Otherwise the catalog entry for the id
		/// creates a new reference in the same prototype mode, giving null when the id is not found
		/// or the type differs.
		/// </summary>
		public static TReference GetIndependentReference<TReference>(this TReference reference) where TReference : Reference
		{
			if ((reference as Reference)?.LinkInfo == null)
				return reference;

			if (!reference.PrototypeMode)
			{
				ReferencesStorage storage = reference.LinkInfo.RootMasterObject.Reference.Storage;

                if (storage != null)
				    return storage.Get(reference.Id, false) as TReference;
            }

			return reference.Connection.ReferenceCatalog.Find(reference.Id)?.CreateReference(reference.PrototypeMode) as TReference;
		}
	}
}
