/*
 * Extension methods that read and change the objects on the other end of a link, preferring a live
 * ReferencesStorage reached from the link's root master reference, then a static reference, and
 * only then the link's own loading and copying. DesktopObject overloads find the link by Guid or
 * ParameterGroup and hand off to the link-level methods, which make that three-way choice through
 * the private helpers FindStorage and CanUseStaticReference at the end. A storage counts as usable
 * only while it is non-null and not disposed, and that check is repeated at each use rather than
 * cached. SetStaticReferences walks LoadSettings beforehand so that relations carry the static
 * references used here.
 */
using System;
using System.Activities;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Links.Extensions
{
	using Resources = SelroLia.DOCs.Resources;
	/// <summary>
	/// Stateless static class: every method works only on its arguments and on the storage or
	/// static reference it finds for the given link, so the methods can be called in any order.
	/// </summary>
	public static class ReferenceObjectLinksExtensions
	{
		#region GetStorageLinkedObject

		#region ReferenceObject of DesktopObject

		/// <summary>
		/// Resolves the one-to-one link by Guid through the ToOne indexer and resolves it as the
		/// OneToOneLink overload does, so the storage-first lookup order is the same.
		/// </summary>
		public static ReferenceObject GetStorageLinkedObject(this DesktopObject desktopObject, Guid linkGuid)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne[linkGuid].GetStorageLinkedObject();
		}

		/// <summary>
		/// Asynchronous form of the Guid lookup; the null check runs synchronously, so a null
		/// desktopObject throws at the call rather than when the ValueTask is awaited.
		/// </summary>
		public static ValueTask<ReferenceObject> GetStorageLinkedObjectAsync(this DesktopObject desktopObject, Guid linkGuid, CancellationToken token = default)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne[linkGuid].GetStorageLinkedObjectAsync(token);
		}

		/// <summary>
		/// Typed wrapper: the `as` cast turns an object of another type into null instead of
		/// throwing, so null can mean either an empty link or a type mismatch. No null check here;
		/// the untyped overload it calls does that.
		/// </summary>
		public static TReferenceObject GetStorageLinkedObject<TReferenceObject>(this DesktopObject desktopObject, Guid linkGuid)
			where TReferenceObject : ReferenceObject
		{
			return desktopObject.GetStorageLinkedObject(linkGuid) as TReferenceObject;
		}

		/// <summary>
		/// `await ... as T` applies the cast to the awaited result, so a wrong runtime type yields
		/// null in the same way as the synchronous typed overload.
		/// </summary>
		public static async ValueTask<TReferenceObject> GetStorageLinkedObjectAsync<TReferenceObject>(this DesktopObject desktopObject, Guid linkGuid, CancellationToken token = default)
			where TReferenceObject : ReferenceObject
		{
			return await desktopObject.GetStorageLinkedObjectAsync(linkGuid, token).ConfigureAwait(false) as TReferenceObject;
		}

		/// <summary>
		/// Same as the Guid overload, but the link is found by its ParameterGroup through the ToOne
		/// indexer.
		/// </summary>
		public static ReferenceObject GetStorageLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne[linkGroup].GetStorageLinkedObject();
		}

		public static ValueTask<ReferenceObject> GetStorageLinkedObjectAsync(this DesktopObject desktopObject, ParameterGroup linkGroup, CancellationToken token = default)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne[linkGroup].GetStorageLinkedObjectAsync(token);
		}

		public static TReferenceObject GetStorageLinkedObject<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup)
			where TReferenceObject : ReferenceObject
		{
			return desktopObject.GetStorageLinkedObject(linkGroup) as TReferenceObject;
		}

		public static async ValueTask<TReferenceObject> GetStorageLinkedObjectAsync<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup, CancellationToken token = default)
			where TReferenceObject : ReferenceObject
		{
			return await desktopObject.GetStorageLinkedObjectAsync(linkGroup, token).ConfigureAwait(false) as TReferenceObject;
		}

		#endregion

		#region ReferenceObject of OneToOneLink

		/// <summary>
		/// Resolves the single linked object in a fixed order: an empty id gives null; a live
		/// storage holding a reference for the slave group supplies the object; next a usable
		/// static reference; last the link's own LinkedObject property.
		/// </summary>
		public static ReferenceObject GetStorageLinkedObject(this OneToOneLink link)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			// Checked before any storage lookup, so an empty link never touches the storage or
			// loads anything.
			if (link.IsEmptyLinkedObjectsId)
				return null;

			// Storage is reached through the link's root master reference; a disposed storage is
			// treated like a missing one and the code moves on to the static reference.
			ReferencesStorage storage = link.FindStorage();
			if (storage != null && !storage.IsDisposed)
			{
				// The slave group id picks the reference inside the storage; if the storage has
				// none for this group, execution falls through to the static-reference check
				// instead of returning null.
				Reference reference = storage.Get(link.LinkGroup.SlaveGroupId);
				if (reference != null)
					return link.GetObjectFromReference(reference);
			}

			// CanUseStaticReference may return true with a null reference when the slave group
			// itself is static, so GetObjectFromReference can be passed null here.
			if (link.CanUseStaticReference(out Reference staticReference))
			{
				return link.GetObjectFromReference(staticReference);
			}

			// Last resort when neither storage nor static reference applies: the link resolves the
			// object itself through LinkedObject.
			return link.LinkedObject;
		}

		/// <summary>
		/// Mirrors the synchronous lookup order step for step, but each branch returns the link's
		/// own ValueTask directly, so this method has no async state machine of its own.
		/// </summary>
		public static ValueTask<ReferenceObject> GetStorageLinkedObjectAsync(this OneToOneLink link, CancellationToken token = default)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			// A default ValueTask<ReferenceObject> completes at once with null, matching the null
			// that the synchronous version returns for an empty link.
			if (link.IsEmptyLinkedObjectsId)
				return default;

			ReferencesStorage storage = link.FindStorage();
			if (storage != null && !storage.IsDisposed)
			{
				Reference reference = storage.Get(link.LinkGroup.SlaveGroupId);
				if (reference != null)
					return link.GetObjectFromReferenceAsync(reference, token: token);
			}

			if (link.CanUseStaticReference(out Reference staticReference))
			{
				return link.GetObjectFromReferenceAsync(staticReference, token: token);
			}

			// Asynchronous counterpart of reading LinkedObject, used only after both the storage
			// and the static-reference paths have been ruled out.
			return link.GetLinkedObjectAsync(token);
		}

		/// <summary>
		/// Typed form of the OneToOneLink lookup; a linked object of another type comes back as
		/// null.
		/// </summary>
		public static TReferenceObject GetStorageLinkedObject<TReferenceObject>(this OneToOneLink link)
			where TReferenceObject : ReferenceObject
		{
			return link.GetStorageLinkedObject() as TReferenceObject;
		}

		public static async ValueTask<TReferenceObject> GetStorageLinkedObjectAsync<TReferenceObject>(this OneToOneLink link, CancellationToken token = default)
			where TReferenceObject : ReferenceObject
		{
			return await link.GetStorageLinkedObjectAsync(token).ConfigureAwait(false) as TReferenceObject;
		}

		#endregion

		#endregion

		#region TryGetStorageLinkedObject

		#region ReferenceObject of DesktopObject

		/// <summary>
		/// Uses Find instead of the indexer; if Find yields null, the OneToOneLink overload
		/// receives null and returns false without throwing, so false here signals that the link
		/// could not be resolved.
		/// </summary>
		public static bool TryGetStorageLinkedObject(this DesktopObject desktopObject, Guid linkGuid, out ReferenceObject linkedObject)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			// The desktopObject null check above still throws; only a failure to resolve the link
			// turns into a false result.
			return desktopObject.Links.ToOne.Find(linkGuid).TryGetStorageLinkedObject(out linkedObject);
		}

		/// <summary>
		/// Typed variant: the result flag comes from the untyped attempt, so it can be true while
		/// linkedObject is null because of a type mismatch.
		/// </summary>
		public static bool TryGetStorageLinkedObject<TReferenceObject>(this DesktopObject desktopObject, Guid linkGuid, out TReferenceObject linkedObject)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne.Find(linkGuid).TryGetStorageLinkedObject(out linkedObject);
		}

		public static bool TryGetStorageLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, out ReferenceObject linkedObject)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne.Find(linkGroup).TryGetStorageLinkedObject(out linkedObject);
		}

		public static bool TryGetStorageLinkedObject<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup, out TReferenceObject linkedObject)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne.Find(linkGroup).TryGetStorageLinkedObject(out linkedObject);
		}

		#endregion

		#region ReferenceObject of OneToOneLink

		/// <summary>
		/// Unlike GetStorageLinkedObject, a null link gives false instead of an exception; every
		/// other path returns true, even when the linked object turns out null.
		/// </summary>
		public static bool TryGetStorageLinkedObject(this OneToOneLink link, out ReferenceObject linkedObject)
		{
			// This is the only false branch, so the return value tells whether a link existed and
			// says nothing about whether an object was found.
			if (link == null)
			{
				linkedObject = null;
				return false;
			}

			// An empty link counts as success with a null object, so callers must check
			// linkedObject as well as the bool.
			if (link.IsEmptyLinkedObjectsId)
			{
				linkedObject = null;
				return true;
			}

			ReferencesStorage storage = link.FindStorage();
			if (storage != null && !storage.IsDisposed)
			{
				Reference reference = storage.Get(link.LinkGroup.SlaveGroupId);
				if (reference != null)
				{
					linkedObject = link.GetObjectFromReference(reference);
					return true;
				}
			}

			// Same static-reference and LinkedObject fallbacks as GetStorageLinkedObject, folded
			// into one if/else so that both reach the shared `return true`.
			if (link.CanUseStaticReference(out Reference staticReference))
			{
				linkedObject = link.GetObjectFromReference(staticReference);
			}
			else
			{
				linkedObject = link.LinkedObject;
			}

			return true;
		}

		/// <summary>
		/// Casts the untyped result after the fact; for example, a found object of a sibling type
		/// gives true together with a null linkedObject.
		/// </summary>
		public static bool TryGetStorageLinkedObject<TReferenceObject>(this OneToOneLink link, out TReferenceObject linkedObject)
			where TReferenceObject : ReferenceObject
		{
			bool result = link.TryGetStorageLinkedObject(out ReferenceObject o);
			linkedObject = o as TReferenceObject;
			return result;
		}

		#endregion

		#endregion

		#region GetStorageLinkedObject

		#region ReferenceObjects of DesktopObject

		/// <summary>
		/// Collection lookup by Guid: the relation is found through FindRelation, and an unknown
		/// Guid throws ArgumentException with the formatted RelationNotFoundError message before
		/// any link is touched.
		/// </summary>
		public static ICollection<ReferenceObject> GetStorageLinkedObjects(this DesktopObject desktopObject, Guid linkGuid)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			// `?? throw` keeps the lookup and its failure in one expression; the message is
			// formatted with the Guid that was not found.
			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return desktopObject.GetStorageLinkedObjectsCore(linkGroup);
		}

		/// <summary>
		/// Asynchronous Guid form; relation lookup and its exceptions happen synchronously before
		/// the core ValueTask is created.
		/// </summary>
		public static ValueTask<ICollection<ReferenceObject>> GetStorageLinkedObjectsAsync(this DesktopObject desktopObject, Guid linkGuid, CancellationToken token = default)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return desktopObject.GetStorageLinkedObjectsCoreAsync(linkGroup, token: token);
		}

		/// <summary>
		/// Typed result is filtered with OfType, so it is lazy and silently drops objects of other
		/// types instead of returning nulls for them.
		/// </summary>
		public static IEnumerable<TReferenceObject> GetStorageLinkedObjects<TReferenceObject>(this DesktopObject desktopObject, Guid linkGuid)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return desktopObject.GetStorageLinkedObjectsCore<TReferenceObject>(linkGroup);
		}

		public static ValueTask<IEnumerable<TReferenceObject>> GetStorageLinkedObjectsAsync<TReferenceObject>(this DesktopObject desktopObject, Guid linkGuid, CancellationToken token = default)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return desktopObject.GetStorageLinkedObjectsCoreAsync<TReferenceObject>(linkGroup, token: token);
		}

		/// <summary>
		/// ParameterGroup forms skip FindRelation and go straight to the core method, which throws
		/// ArgumentNullException for a null group because throwOnError defaults to true.
		/// </summary>
		public static ICollection<ReferenceObject> GetStorageLinkedObjects(this DesktopObject desktopObject, ParameterGroup linkGroup)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.GetStorageLinkedObjectsCore(linkGroup);
		}

		public static ValueTask<ICollection<ReferenceObject>> GetStorageLinkedObjectsAsync(this DesktopObject desktopObject, ParameterGroup linkGroup, CancellationToken token = default)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.GetStorageLinkedObjectsCoreAsync(linkGroup, token: token);
		}

		public static IEnumerable<TReferenceObject> GetStorageLinkedObjects<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.GetStorageLinkedObjectsCore<TReferenceObject>(linkGroup);
		}

		public static ValueTask<IEnumerable<TReferenceObject>> GetStorageLinkedObjectsAsync<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup, CancellationToken token = default)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.GetStorageLinkedObjectsCoreAsync<TReferenceObject>(linkGroup, token: token);
		}

		/// <summary>
		/// Try form: an unknown Guid and every error inside the core method give false with null
		/// objects; an empty link gives true with an empty list.
		/// </summary>
		public static bool TryGetStorageLinkedObjects(this DesktopObject desktopObject, Guid linkGuid, out ICollection<ReferenceObject> objects)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid);
			if (linkGroup == null)
			{
				objects = null;
				return false;
			}

			// Passing false makes the core return null instead of throwing for a missing or
			// unsuitable link, and that null is what turns into the false result.
			objects = desktopObject.GetStorageLinkedObjectsCore(linkGroup, false);
			return objects != null;
		}

		/// <summary>
		/// Typed Try form; true means the core produced a list, and the filtered sequence may still
		/// be empty when no item matches TReferenceObject.
		/// </summary>
		public static bool TryGetStorageLinkedObjects<TReferenceObject>(this DesktopObject desktopObject, Guid linkGuid, out IEnumerable<TReferenceObject> objects)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid);
			if (linkGroup == null)
			{
				objects = null;
				return false;
			}

			objects = desktopObject.GetStorageLinkedObjectsCore<TReferenceObject>(linkGroup, false);
			return objects != null;
		}

		/// <summary>
		/// A null group is handled here and never reaches the core, which would also return null
		/// for it when throwOnError is false.
		/// </summary>
		public static bool TryGetStorageLinkedObjects(this DesktopObject desktopObject, ParameterGroup linkGroup, out ICollection<ReferenceObject> objects)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			if (linkGroup == null)
			{
				objects = null;
				return false;
			}

			objects = desktopObject.GetStorageLinkedObjectsCore(linkGroup, false);
			return objects != null;
		}

		public static bool TryGetStorageLinkedObjects<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup, out IEnumerable<TReferenceObject> objects)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			if (linkGroup == null)
			{
				objects = null;
				return false;
			}

			objects = desktopObject.GetStorageLinkedObjectsCore<TReferenceObject>(linkGroup, false);
			return objects != null;
		}

		#endregion

		#region ReferenceObjects of DesktopObject (Core)

		/// <summary>
		/// Builds a new list of linked objects for a to-many or any-reference link, preferring
		/// storage, then a static reference, then loading through the link. With throwOnError
		/// false, each failure returns null, so callers can tell failure (null) from an empty link
		/// (empty list).
		/// </summary>
		private static ICollection<ReferenceObject> GetStorageLinkedObjectsCore(this DesktopObject desktopObject, ParameterGroup linkGroup, bool throwOnError = true)
		{
			if (linkGroup == null)
			{
				if (throwOnError)
					throw new ArgumentNullException(nameof(linkGroup));

				return null;
			}

			// OneToMany and ManyToMany share one branch and AnyReference has its own; any other
			// link type leaves the switch and is accepted only if it is a table one-to-many
			// relation.
			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
					{
						// Find is used instead of the indexer so that a link the object lacks can
						// be reported through throwOnError.
						OneToManyRelation link = desktopObject.Links.ToMany.Find(linkGroup);
						if (link == null)
						{
							if (throwOnError)
								throw new ArgumentException(string.Format(Resources.Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

							return null;
						}

						// An empty link returns a fresh empty list at once, without looking for
						// storage or loading anything.
						if (link.IsEmptyLinkedObjects)
							return new List<ReferenceObject>();

						// Only a concrete OneToManyLink can read its objects from a reference;
						// other OneToManyRelation kinds skip the storage and static paths and go
						// straight to loading.
						if (link is OneToManyLink oneToManyLink)
						{
							ReferencesStorage storage = link.FindStorage();
							if (storage != null && !storage.IsDisposed)
							{
								Reference reference = storage.Get(link.LinkGroup.SlaveGroupId);
								if (reference != null)
									return oneToManyLink.GetObjectsFromReference(reference);
							}

							if (link.CanUseStaticReference(out Reference staticReference))
							{
								return oneToManyLink.GetObjectsFromReference(staticReference);
							}

							// Fallback path: Objects is loaded first so that enumerating the link
							// afterwards yields its objects, which are then copied into a new list
							// so later changes to the link do not alter the returned collection.
							link.Objects.Load();

							List<ReferenceObject> linkedList = new List<ReferenceObject>();
							linkedList.AddRange(link);
							return linkedList;
						}

						link.Objects.Load();

						List<ReferenceObject> linkedObjects = new List<ReferenceObject>();
						linkedObjects.AddRange(link);
						return linkedObjects;
					}

				// Any-reference links can point into several references, so instead of a single
				// slave-group reference they get a resolver that asks the storage for each id.
				case LinkType.AnyReference:
					{
						AnyReferenceLink link = desktopObject.Links.AnyReference.Find(linkGroup);
						if (link == null)
						{
							if (throwOnError)
								throw new ArgumentException(string.Format(Resources.Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

							return null;
						}

						// Any-reference links test IsEmptyLinkedObjectsId, while the to-many
						// branch above tests IsEmptyLinkedObjects.
						if (link.IsEmptyLinkedObjectsId)
							return new List<ReferenceObject>();

						// No static-reference step exists for this link type: either a live
						// storage resolves ids through the lambda, or the link loads itself.
						ReferencesStorage storage = link.FindStorage();
						if (storage != null && !storage.IsDisposed)
						{
							return link.GetObjectsFromReference(id => storage.Get(id),
								StaticReferenceLoadSettings.ForbidFullLoading);
						}

						// Load has to run before AddRange, which enumerates the link directly; the
						// copy again separates the result from the link.
						link.Load();

						List<ReferenceObject> linkedObjects = new List<ReferenceObject>();
						linkedObjects.AddRange(link);
						return linkedObjects;
					}
			}

			// Reached only for link types outside the switch. For example, a group whose type is
			// not OneToMany, ManyToMany or AnyReference but whose IsTableOneToMany is true is
			// handled by the block below exactly like a OneToMany link.
			if (!linkGroup.IsTableOneToMany)
			{
				if (throwOnError)
					throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationIsNotOneToManyError, linkGroup), nameof(linkGroup));

				return null;
			}

			{
				// Repeats the OneToMany/ManyToMany branch for table one-to-many relations: storage
				// reference, then static reference, then Objects.Load and a copy.
				OneToManyRelation link = desktopObject.Links.ToMany.Find(linkGroup);
				if (link == null)
				{
					if (throwOnError)
						throw new ArgumentException(string.Format(Resources.Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

					return null;
				}

				if (link.IsEmptyLinkedObjects)
					return new List<ReferenceObject>();

				if (link is OneToManyLink oneToManyLink)
				{
					ReferencesStorage storage = link.FindStorage();
					if (storage != null && !storage.IsDisposed)
					{
						Reference reference = storage.Get(link.LinkGroup.SlaveGroupId);
						if (reference != null)
							return oneToManyLink.GetObjectsFromReference(reference);
					}

					if (link.CanUseStaticReference(out Reference staticReference))
					{
						return oneToManyLink.GetObjectsFromReference(staticReference);
					}

					link.Objects.Load();

					List<ReferenceObject> linkedList = new List<ReferenceObject>();
					linkedList.AddRange(link);
					return linkedList;
				}

				link.Objects.Load();

				List<ReferenceObject> linkedObjects = new List<ReferenceObject>();
				linkedObjects.AddRange(link);
				return linkedObjects;
			}
		}

		/// <summary>
		/// Asynchronous mirror of GetStorageLinkedObjectsCore with the same branches, empty-list
		/// and null results; only the loading and the reference conversion are awaited.
		/// ConfigureAwait(false) is used throughout, so continuations need not return to the
		/// caller's context.
		/// </summary>
		private static async ValueTask<ICollection<ReferenceObject>> GetStorageLinkedObjectsCoreAsync(this DesktopObject desktopObject, ParameterGroup linkGroup, bool throwOnError = true, CancellationToken token = default)
		{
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
					{
						OneToManyRelation link = desktopObject.Links.ToMany.Find(linkGroup);
						if (link == null)
						{
							if (throwOnError)
								throw new ArgumentException(string.Format(Resources.Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

							return null;
						}

						if (link.IsEmptyLinkedObjects)
							return new List<ReferenceObject>();

						if (link is OneToManyLink oneToManyLink)
						{
							ReferencesStorage storage = link.FindStorage();
							if (storage != null && !storage.IsDisposed)
							{
								// This storage lookup passes true as a second argument to Get,
								// whereas the synchronous core calls Get with the id alone; keep
								// both in mind when changing either method.
								Reference reference = storage.Get(link.LinkGroup.SlaveGroupId, true);
								if (reference != null)
									return await oneToManyLink.GetObjectsFromReferenceAsync(reference, token: token).ConfigureAwait(false);
							}

							if (link.CanUseStaticReference(out Reference staticReference))
							{
								return await oneToManyLink.GetObjectsFromReferenceAsync(staticReference, token: token).ConfigureAwait(false);
							}

							await link.Objects.LoadAsync(token: token).ConfigureAwait(false);

							List<ReferenceObject> linkedList = new List<ReferenceObject>();
							linkedList.AddRange(link);
							return linkedList;
						}

						await link.Objects.LoadAsync(token: token).ConfigureAwait(false);

						List<ReferenceObject> linkedObjects = new List<ReferenceObject>();
						linkedObjects.AddRange(link);
						return linkedObjects;
					}

				case LinkType.AnyReference:
					{
						AnyReferenceLink link = desktopObject.Links.AnyReference.Find(linkGroup);
						if (link == null)
						{
							if (throwOnError)
								throw new ArgumentException(string.Format(Resources.Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

							return null;
						}

						if (link.IsEmptyLinkedObjectsId)
							return new List<ReferenceObject>();

						ReferencesStorage storage = link.FindStorage();
						if (storage != null && !storage.IsDisposed)
						{
							// The resolver lambda captures the storage found just above and is
							// handed over with the token; the settings flag is the same as in the
							// synchronous branch.
							return await link.GetObjectsFromReferenceAsync(id => storage.Get(id),
								StaticReferenceLoadSettings.ForbidFullLoading, token).ConfigureAwait(false);
						}

						await link.LoadAsync(token).ConfigureAwait(false);

						List<ReferenceObject> linkedObjects = new List<ReferenceObject>();
						linkedObjects.AddRange(link);
						return linkedObjects;
					}
			}

			if (!linkGroup.IsTableOneToMany)
			{
				if (throwOnError)
					throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationIsNotOneToManyError, linkGroup), nameof(linkGroup));

				return null;
			}

			{
				OneToManyRelation link = desktopObject.Links.ToMany.Find(linkGroup);
				if (link == null)
				{
					if (throwOnError)
						throw new ArgumentException(string.Format(Resources.Strings.Messages.ObjectNotContainsLinkError, desktopObject, linkGroup), nameof(linkGroup));

					return null;
				}

				if (link.IsEmptyLinkedObjects)
					return new List<ReferenceObject>();

				if (link is OneToManyLink oneToManyLink)
				{
					ReferencesStorage storage = link.FindStorage();
					if (storage != null && !storage.IsDisposed)
					{
						Reference reference = storage.Get(link.LinkGroup.SlaveGroupId, true);
						if (reference != null)
							return await oneToManyLink.GetObjectsFromReferenceAsync(reference, token: token).ConfigureAwait(false);
					}

					if (link.CanUseStaticReference(out Reference staticReference))
					{
						return await oneToManyLink.GetObjectsFromReferenceAsync(staticReference, token: token).ConfigureAwait(false);
					}

					await link.Objects.LoadAsync(token: token).ConfigureAwait(false);

					List<ReferenceObject> linkedList = new List<ReferenceObject>();
					linkedList.AddRange(link);
					return linkedList;
				}

				await link.Objects.LoadAsync(token: token).ConfigureAwait(false);

				List<ReferenceObject> linkedObjects = new List<ReferenceObject>();
				linkedObjects.AddRange(link);
				return linkedObjects;
			}
		}

		/// <summary>
		/// Typed core: null from the untyped core, for example an unknown link when throwOnError is
		/// false, passes through as null because of the `?.` operator.
		/// </summary>
		private static IEnumerable<TReferenceObject> GetStorageLinkedObjectsCore<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup, bool throwOnError = true)
			where TReferenceObject : ReferenceObject
		{
			ICollection<ReferenceObject> linkedObjects = desktopObject.GetStorageLinkedObjectsCore(linkGroup, throwOnError);
			// OfType is deferred: the list is already built, but filtering happens on each
			// enumeration. For example, a list of 3 objects of which 1 is a TReferenceObject
			// yields 1 item.
			return linkedObjects?.OfType<TReferenceObject>();
		}

		/// <summary>
		/// Async typed core; awaits the untyped list and then applies the same null-preserving,
		/// lazy OfType filter.
		/// </summary>
		private static async ValueTask<IEnumerable<TReferenceObject>> GetStorageLinkedObjectsCoreAsync<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup, bool throwOnError = true, CancellationToken token = default)
			where TReferenceObject : ReferenceObject
		{
			ICollection<ReferenceObject> linkedObjects = await desktopObject.GetStorageLinkedObjectsCoreAsync(linkGroup, throwOnError, token).ConfigureAwait(false);
			return linkedObjects?.OfType<TReferenceObject>();
		}

		#endregion

		#endregion

		#region SetStorageLinkedObject

		#region ReferenceObject of DesktopObject

		/// <summary>
		/// Replaces the target of a one-to-one link found by Guid; the ToOne indexer does the
		/// lookup and the OneToOneLink overload does the work.
		/// </summary>
		public static ReferenceObject SetStorageLinkedObject(this DesktopObject desktopObject, Guid linkGuid, ReferenceObject newLinkedObject, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne[linkGuid].SetStorageLinkedObject(newLinkedObject, appendInStorage);
		}

		public static ReferenceObject SetStorageLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferenceObject newLinkedObject, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			return desktopObject.Links.ToOne[linkGroup].SetStorageLinkedObject(newLinkedObject, appendInStorage);
		}

		#endregion

		#region ReferenceObject of OneToOneLink

		/// <summary>
		/// Sets the linked object through the same storage, static-reference, plain order as the
		/// getter. With a live storage and appendInStorage true, the object is first replaced by
		/// whatever storage.Append returns, and that returned object is the one linked.
		/// </summary>
		public static ReferenceObject SetStorageLinkedObject(this OneToOneLink link, ReferenceObject newLinkedObject, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			ReferencesStorage storage = link.FindStorage();
			if (storage != null && !storage.IsDisposed)
			{
				// A null newLinkedObject is not appended but still reaches the setters below, so
				// null clears the link through whichever path applies.
				if (appendInStorage && newLinkedObject != null)
					newLinkedObject = storage.Append(newLinkedObject);

				// Appending happens before this lookup, so if the storage has no reference for the
				// slave group, the appended object still goes on to the static or plain setter.
				Reference reference = storage.Get(link.LinkGroup.SlaveGroupId);
				if (reference != null)
					return link.SetLinkedObjectWithNoCopy(newLinkedObject, reference);
			}

			// The static reference is tried even when a live storage existed but held no matching
			// reference.
			if (link.CanUseStaticReference(out Reference staticReference))
			{
				return link.SetLinkedObjectWithNoCopy(newLinkedObject, staticReference);
			}

			// Plain SetLinkedObject is used only when neither storage nor static reference
			// applies; the other two paths use the WithNoCopy setters.
			return link.SetLinkedObject(newLinkedObject);
		}

		#endregion

		#endregion

		#region AddStorageLinkedObject

		#region ReferenceObject of DesktopObject

		/// <summary>
		/// A null object returns null before the relation lookup, so an unknown Guid does not throw
		/// in that case.
		/// </summary>
		public static ReferenceObject AddStorageLinkedObject(this DesktopObject desktopObject, Guid linkGuid, ReferenceObject newLinkedObject, bool appendInStorage = true)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			if (newLinkedObject == null)
				return null;

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return desktopObject.AddStorageLinkedObject(linkGroup, newLinkedObject, appendInStorage);
		}

		/// <summary>
		/// Dispatches by link type. The OneToMany/ManyToMany cast to OneToManyLink throws
		/// InvalidCastException when the indexer returns some other OneToManyRelation, and other
		/// link types throw ArgumentException.
		/// </summary>
		public static ReferenceObject AddStorageLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferenceObject newLinkedObject, bool appendInStorage = true)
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
					return ((OneToManyLink)desktopObject.Links.ToMany[linkGroup]).AddStorageLinkedObject(newLinkedObject, appendInStorage);

				case LinkType.AnyReference:
					return desktopObject.Links.AnyReference[linkGroup].AddStorageLinkedObject(newLinkedObject, appendInStorage);
			}

			throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
		}

		#endregion

		#region ReferenceObject of OneToManyLink

		/// <summary>
		/// With a live storage the object is optionally appended and then added without copying; no
		/// reference or static check is made here, unlike the one-to-one setter and RemoveAll.
		/// </summary>
		public static ReferenceObject AddStorageLinkedObject(this OneToManyLink link, ReferenceObject newLinkedObject, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			if (newLinkedObject == null)
				return null;

			ReferencesStorage storage = link.FindStorage();
			if (storage != null && !storage.IsDisposed)
			{
				if (appendInStorage)
					newLinkedObject = storage.Append(newLinkedObject);

				// The storage branch always returns here, so AddLinkedObject below runs only when
				// there is no usable storage.
				return link.AddLinkedObjectWithNoCopy(newLinkedObject);
			}

			return link.AddLinkedObject(newLinkedObject);
		}

		#endregion

		#region ReferenceObject of AnyReferenceLink

		/// <summary>
		/// `&amp;&amp;` binds tighter than `||`, so the first path runs when the storage is live or
		/// when the link is empty; in the empty-link case storage may be null or disposed.
		/// </summary>
		public static ReferenceObject AddStorageLinkedObject(this AnyReferenceLink link, ReferenceObject newLinkedObject, bool appendInStorage = true)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			if (newLinkedObject == null)
				return null;

			ReferencesStorage storage = link.FindStorage();
			if (storage != null && !storage.IsDisposed || link.IsEmptyLinkedObjects)
			{
				// The storage check is repeated because the branch can be entered through
				// IsEmptyLinkedObjects alone; appending needs a live storage in any case.
				if (appendInStorage && storage != null && !storage.IsDisposed)
					newLinkedObject = storage.Append(newLinkedObject);

				return link.AddLinkedObjectWithNoCopy(newLinkedObject, id => storage.Get(id));
			}

			return link.AddLinkedObject(newLinkedObject);
		}

		#endregion

		#region ReferenceObjects of DesktopObject

		/// <summary>
		/// An empty collection returns an empty list before FindRelation, so an unknown Guid throws
		/// only when there is something to add; a null collection throws ArgumentNullException
		/// first.
		/// </summary>
		public static ICollection<ReferenceObject> AddStorageLinkedObjects<TReferenceObject>(this DesktopObject desktopObject, Guid linkGuid, ICollection<TReferenceObject> newLinkedObjects, bool appendInStorage = true)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			if (newLinkedObjects == null)
				throw new ArgumentNullException(nameof(newLinkedObjects));

			if (newLinkedObjects.Count == 0)
				return new List<ReferenceObject>();

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return desktopObject.AddStorageLinkedObjects(linkGroup, newLinkedObjects, appendInStorage);
		}

		/// <summary>
		/// Same dispatch and cast behaviour as the single-object AddStorageLinkedObject, applied to
		/// a collection.
		/// </summary>
		public static ICollection<ReferenceObject> AddStorageLinkedObjects<TReferenceObject>(this DesktopObject desktopObject, ParameterGroup linkGroup, ICollection<TReferenceObject> newLinkedObjects, bool appendInStorage = true)
			where TReferenceObject : ReferenceObject
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			if (linkGroup == null)
				throw new ArgumentNullException(nameof(linkGroup));

			if (newLinkedObjects == null)
				throw new ArgumentNullException(nameof(newLinkedObjects));

			if (newLinkedObjects.Count == 0)
				return new List<ReferenceObject>();

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
					return ((OneToManyLink)desktopObject.Links.ToMany[linkGroup]).AddStorageLinkedObjects(newLinkedObjects, appendInStorage);

				case LinkType.AnyReference:
					return desktopObject.Links.AnyReference[linkGroup].AddStorageLinkedObjects(newLinkedObjects, appendInStorage);
			}

			throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
		}

		#endregion

		#region ReferenceObjects of OneToManyLink

		/// <summary>
		/// Adds each object in input order and collects the non-null results. For example, 3 inputs
		/// where one add returns null give a list of 2, so the result count may be smaller than the
		/// input count.
		/// </summary>
		public static ICollection<ReferenceObject> AddStorageLinkedObjects<TReferenceObject>(this OneToManyLink link, ICollection<TReferenceObject> newLinkedObjects, bool appendInStorage = true)
			where TReferenceObject : ReferenceObject
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			if (newLinkedObjects == null)
				throw new ArgumentNullException(nameof(newLinkedObjects));

			if (newLinkedObjects.Count == 0)
				return new List<ReferenceObject>();

			ReferencesStorage storage = link.FindStorage();
			// Capacity is set to the input count, the largest size the result can reach.
			List<ReferenceObject> linkedObjects = new List<ReferenceObject>(newLinkedObjects.Count);

			if (storage != null && !storage.IsDisposed)
			{
				// Append takes the whole collection, and the returned collection replaces the
				// input before the loop, so the loop adds the objects the storage returned.
				if (appendInStorage)
					newLinkedObjects = storage.Append(newLinkedObjects);

				foreach (TReferenceObject linkedObject in newLinkedObjects)
				{
					// Inside the storage branch every object goes through
					// AddLinkedObjectWithNoCopy; the else branch uses AddLinkedObject for every
					// object, so one call never mixes the two.
					ReferenceObject result = link.AddLinkedObjectWithNoCopy(linkedObject);
					if (result != null)
						linkedObjects.Add(result);
				}
			}
			else
			{
				foreach (TReferenceObject linkedObject in newLinkedObjects)
				{
					ReferenceObject result = link.AddLinkedObject(linkedObject);
					if (result != null)
						linkedObjects.Add(result);
				}
			}

			return linkedObjects;
		}

		#endregion

		#region ReferenceObjects of AnyReferenceLink

		/// <summary>
		/// Collection form of the any-reference add: the branch choice (live storage or empty link)
		/// is made once for the whole batch and null results are skipped.
		/// </summary>
		public static ICollection<ReferenceObject> AddStorageLinkedObjects<TReferenceObject>(this AnyReferenceLink link, ICollection<TReferenceObject> newLinkedObjects, bool appendInStorage = true)
			where TReferenceObject : ReferenceObject
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			if (newLinkedObjects == null)
				throw new ArgumentNullException(nameof(newLinkedObjects));

			if (newLinkedObjects.Count == 0)
				return new List<ReferenceObject>();

			ReferencesStorage storage = link.FindStorage();
			List<ReferenceObject> linkedObjects = new List<ReferenceObject>(newLinkedObjects.Count);

			if (storage != null && !storage.IsDisposed || link.IsEmptyLinkedObjects)
			{
				if (appendInStorage && storage != null && !storage.IsDisposed)
					newLinkedObjects = storage.Append(newLinkedObjects);

				foreach (TReferenceObject linkedObject in newLinkedObjects)
				{
					// Each add gets a new resolver lambda over the same captured storage, the one
					// that was current when the method started.
					ReferenceObject result = link.AddLinkedObjectWithNoCopy(linkedObject, id => storage.Get(id));
					if (result != null)
						linkedObjects.Add(result);
				}
			}
			else
			{
				foreach (TReferenceObject linkedObject in newLinkedObjects)
				{
					ReferenceObject result = link.AddLinkedObject(linkedObject);
					if (result != null)
						linkedObjects.Add(result);
				}
			}

			return linkedObjects;
		}

		#endregion

		#endregion

		#region RemoveStorageLinkedObject

		#region ReferenceObject of DesktopObject

		/// <summary>
		/// Removes one object from a link found by Guid; an unknown Guid throws ArgumentException
		/// even when linkedObject is null, because the lookup runs first.
		/// </summary>
		public static bool RemoveStorageLinkedObject(this DesktopObject desktopObject, Guid linkGuid, ReferenceObject linkedObject)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			return desktopObject.RemoveStorageLinkedObject(linkGroup, linkedObject);
		}

		/// <summary>
		/// Returns false for a null object before the link type is inspected; otherwise the result
		/// is whatever the chosen remove method reports.
		/// </summary>
		public static bool RemoveStorageLinkedObject(this DesktopObject desktopObject, ParameterGroup linkGroup, ReferenceObject linkedObject)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			if (linkedObject == null)
				return false;

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
					{
						OneToManyLink link = (OneToManyLink)desktopObject.Links.ToMany[linkGroup];
						ReferencesStorage storage = link.FindStorage();
						// To-many removal takes the no-copy path when either a live storage or a
						// usable static reference exists; the static reference itself is discarded
						// because RemoveLinkedObjectWithNoCopy takes no reference.
						if (storage != null && !storage.IsDisposed
							|| link.CanUseStaticReference(out _))
						{
							return link.RemoveLinkedObjectWithNoCopy(linkedObject);
						}
						else
						{
							return link.RemoveLinkedObject(linkedObject);
						}
					}

				case LinkType.AnyReference:
					{
						// Any-reference removal has no static-reference option: the no-copy path
						// needs a live storage to resolve ids.
						AnyReferenceLink link = desktopObject.Links.AnyReference[linkGroup];
						ReferencesStorage storage = link.FindStorage();
						if (storage != null && !storage.IsDisposed)
						{
							return link.RemoveLinkedObjectWithNoCopy(linkedObject, id => storage.Get(id));
						}
						else
						{
							return link.RemoveLinkedObject(linkedObject);
						}
					}
			}

			throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
		}

		#endregion

		#endregion

		#region RemoveAllStorageLinkedObject

		/// <summary>
		/// Clears a link found by Guid; FindRelation failure throws ArgumentException before
		/// anything is removed.
		/// </summary>
		public static void RemoveAllStorageLinkedObjects(this DesktopObject desktopObject, Guid linkGuid)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			ParameterGroup linkGroup = desktopObject.FindRelation(linkGuid) ?? throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationNotFoundError, linkGuid), nameof(linkGuid));
			desktopObject.RemoveAllStorageLinkedObjects(linkGroup);
		}

		/// <summary>
		/// Dispatches to the link-level RemoveAll overloads by link type, with the same cast and
		/// unsupported-type behaviour as AddStorageLinkedObject.
		/// </summary>
		public static void RemoveAllStorageLinkedObjects(this DesktopObject desktopObject, ParameterGroup linkGroup)
		{
			if (desktopObject == null)
				throw new ArgumentNullException(nameof(desktopObject));

			if (linkGroup == null)
				throw new ArgumentNullException(nameof(linkGroup));

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToMany:
				case LinkType.ManyToMany:
					((OneToManyLink)desktopObject.Links.ToMany[linkGroup]).RemoveAllStorageLinkedObjects();
					return;

				case LinkType.AnyReference:
					desktopObject.Links.AnyReference[linkGroup].RemoveAllStorageLinkedObjects();
					return;
			}

			throw new ArgumentException(string.Format(Resources.Strings.Messages.RelationIsNotLinkToManyOrAnyReference, linkGroup), nameof(linkGroup));
		}

		#endregion

		#region RemoveAllStorageLinkedObject

		/// <summary>
		/// Clears a to-many link: a live storage supplies the slave-group reference, otherwise a
		/// usable static reference is used, otherwise the link's plain RemoveAll runs.
		/// </summary>
		public static void RemoveAllStorageLinkedObjects(this OneToManyLink link)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			ReferencesStorage storage = link.FindStorage();
			if (storage != null && !storage.IsDisposed)
			{
				// The reference from Get is passed to RemoveAllWithNoCopy without a null check,
				// unlike the getters, which fall back when it is null.
				Reference reference = storage.Get(link.LinkGroup.SlaveGroupId, true);
				link.RemoveAllWithNoCopy(reference);
			}
			else if (link.CanUseStaticReference(out Reference staticReference))
			{
				link.RemoveAllWithNoCopy(staticReference);
			}
			else
			{
				link.RemoveAll();
			}
		}

		/// <summary>
		/// Clears an any-reference link through a storage resolver when the storage is live; there
		/// is no static-reference branch for this link type.
		/// </summary>
		public static void RemoveAllStorageLinkedObjects(this AnyReferenceLink link)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			ReferencesStorage storage = link.FindStorage();
			if (storage != null && !storage.IsDisposed)
				link.RemoveAllWithNoCopy(id => storage.Get(id));
			else
				link.RemoveAll();
		}

		#endregion

		#region SetStaticReferences

		/// <summary>
		/// Sets loadSettings on each relation's settings and, where the relation has a master
		/// group, continues with the SetStaticReferences overload for that relation's settings,
		/// passing the same value.
		/// </summary>
		public static void SetStaticReferences(this LoadSettings settings, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None)
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			foreach (RelationLoadSettings relationSettings in settings.Relations)
			{
				// Nested relations are processed only when SetStaticReferencesCore returns true,
				// that is, when the relation has a master group.
				if (relationSettings.SetStaticReferencesCore(loadSettings))
					relationSettings.SetStaticReferences(loadSettings);
			}
		}

		/// <summary>
		/// Like the overload above, except that a relation whose Guid is in ignoreLinks keeps its
		/// own static settings unchanged while its nested relations are still processed.
		/// </summary>
		public static void SetStaticReferences(this LoadSettings settings, ICollection<Guid> ignoreLinks, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None)
		{
			if (settings == null)
				throw new ArgumentNullException(nameof(settings));

			foreach (RelationLoadSettings relationSettings in settings.Relations)
			{
				// Short-circuit evaluation does the ignoring: when Contains is true,
				// SetStaticReferencesCore is never called, yet the recursive call still runs with
				// the same ignore list.
				if (ignoreLinks.Contains(relationSettings.Relation.Guid) || relationSettings.SetStaticReferencesCore(loadSettings))
					relationSettings.SetStaticReferences(ignoreLinks, loadSettings);
			}
		}

		/// <summary>
		/// Records the static-reference settings on one relation and, if its master group is backed
		/// by a static ReferenceInfo, stores a newly created static reference; the result tells the
		/// caller whether to descend into nested relations.
		/// </summary>
		private static bool SetStaticReferencesCore(this RelationLoadSettings settings, StaticReferenceLoadSettings loadSettings)
		{
			// Assigned before the master-group check, so even a relation without a master group
			// takes the new settings value.
			settings.StaticReferenceSettings = loadSettings;
			ParameterGroup masterGroup = settings.MasterGroup;
			if (masterGroup == null)
				return false;

			ReferenceInfo referenceInfo = masterGroup?.ReferenceInfo;

			// A non-static ReferenceInfo leaves StaticReference as it was but still returns true,
			// so descent continues.
			if (referenceInfo != null && referenceInfo.IsStatic)
				settings.StaticReference = referenceInfo.CreateReference();

			return true;
		}

		#endregion

		/// <summary>
		/// Storage is always located from the link's root master reference, so every link under the
		/// same root master reference finds the same storage.
		/// </summary>
		private static ReferencesStorage FindStorage(this LinkInfo link)
		{
			return link.RootMasterReference.FindStorageInReference();
		}

		/// <summary>
		/// Decides whether a static reference can stand in for a storage. True with a null
		/// reference means the slave group is static; true with a reference means the topmost
		/// master reference belongs to the slave group.
		/// </summary>
		private static bool CanUseStaticReference(this LinkInfo link, out Reference reference)
		{
			reference = null;

			// A link that is loaded but whose linked-object ids are not loaded is refused at once,
			// before any static check.
			if (!link.IsLinkedObjectIdsLoaded && link.IsLoaded)
				return false;

			// The `?.` and `== true` make a null SlaveGroup count as not static instead of
			// throwing; in this case reference stays null even though the result is true.
			if (link.LinkGroup.SlaveGroup?.ReferenceInfo.IsStatic == true)
				return true;

			// Walks upward: while the current reference has LinkInfo, move to that link's root
			// master object's reference. For example, starting at reference R1 whose LinkInfo
			// leads to a master in R2, and R2 has no LinkInfo, the loop stops at R2.
			Reference masterReference = link.RootMasterObject.Reference;
			while (masterReference?.LinkInfo != null)
				masterReference = masterReference.LinkInfo.RootMasterObject.Reference;

			// Only a topmost reference whose ParameterGroup is the slave group itself is handed
			// back for reuse; any other group gives false.
			if (masterReference != null && masterReference.ParameterGroup == link.LinkGroup?.SlaveGroup)
			{
				reference = masterReference;
				return true;
			}

			return false;
		}
	}
}
