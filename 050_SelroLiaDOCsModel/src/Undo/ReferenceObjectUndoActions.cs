/*
 * Records reversible edits to reference objects so they can be undone and redone: changes to a
 * to-many link's set of linked objects, a change of parent, and the creation of an object. Each
 * action stores identifiers when it is built, such as reference and object ids, the link group
 * Guid and parent ids, instead of the objects themselves. Undo and Redo look those objects up
 * again and quietly skip any that can no longer be found. GetKey gives each action a comparable
 * identity built from one of the key classes defined here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Undo
{
	#region AnyReferenceLinkUndoAction

	/// <summary>
	/// Описывает операцию отмены изменений списка произвольных связей (<see cref="AnyReferenceLink"/>).
	/// </summary>
	class AnyReferenceLinkUndoAction : ReferenceObjectUndoAction
	{
		#region Properties

		/// <summary>
		/// Guid of the link group; Undo and Redo use it to find the same link on the object again,
		/// and GetKey uses it as part of the key.
		/// </summary>
		private Guid LinkGuid
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the added objects keys.
		/// </summary>
		/// <value>
		/// The added objects keys.
		/// </value>
		private List<KeyValuePair<Int32, Int32>> AddedObjects
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the deleted objects keys.
		/// </summary>
		/// <value>
		/// The deleted objects keys.
		/// </value>
		private List<KeyValuePair<Int32, Int32>> DeletedObjects
		{
			get;
			set;
		}

		#endregion

		#region AnyReferenceLinkUndoAction()

		public AnyReferenceLinkUndoAction(ReferenceObject referenceObject, AnyReferenceLink link)
			: base(referenceObject)
		{
			LinkGuid = link.LinkGroup.Guid;

			// Each added object is stored as (Reference.Id, object Id) so FindObject can resolve
			// it later through the reference catalog; a null result becomes an empty list, so the
			// loops in Undo and Redo simply do nothing.
			AddedObjects = link.GetAddedObjects() != null ?
				link.GetAddedObjects().Select(ro => new KeyValuePair<Int32, Int32>(ro.Reference.Id, ro.Id)).ToList() :
				new List<KeyValuePair<Int32, Int32>>();

			// Deleted objects already arrive as (reference id, object id) pairs, in the same shape
			// FindObject expects.
			DeletedObjects = link.GetDeletedObjectsKeys() != null ? link.GetDeletedObjectsKeys() : new List<KeyValuePair<Int32, Int32>>();

			SetName(String.Format("{0} \"{1}\"", Texts.ChangeLinkEventName, referenceObject.ToString()));
		}

		#endregion

		#region Undo

		/// <summary>
		/// Производит отмену изменений.
		/// </summary>
		public override void Undo()
		{
			// With no object to act on, Undo does nothing instead of throwing.
			if (ReferenceObject == null)
			{
				return;
			}

			// The link is looked up again by group Guid; if the object no longer has that link,
			// nothing is undone.
			AnyReferenceLink link = ReferenceObject.Links.AnyReference.FirstOrDefault(lnk => lnk.LinkGroup.Guid == LinkGuid);

			if (link == null)
			{
				return;
			}

			// Undo reverses the recorded change: objects that were added are unlinked, then
			// objects that were deleted are linked again. Redo runs the same two loops with the
			// calls swapped.
			foreach (KeyValuePair<Int32, Int32> pair in AddedObjects)
			{
				// Objects that cannot be found are skipped one by one, so the rest of the list is
				// still processed.
				ReferenceObject addedReferenceObject = FindObject(pair);

				if (addedReferenceObject != null)
				{
					link.RemoveLinkedObject(addedReferenceObject);
				}
			}

			foreach (KeyValuePair<Int32, Int32> pair in DeletedObjects)
			{
				ReferenceObject deletedReferenceObject = FindObject(pair);

				if (deletedReferenceObject != null)
				{
					link.AddLinkedObject(deletedReferenceObject);
				}
			}
		}

		#endregion

		#region Redo

		/// <summary>
		/// Повторяет изменение.
		/// </summary>
		public override void Redo()
		{
			if (ReferenceObject == null)
			{
				return;
			}

			AnyReferenceLink link = ReferenceObject.Links.AnyReference.FirstOrDefault(lnk => lnk.LinkGroup.Guid == LinkGuid);

			if (link == null)
			{
				return;
			}

			foreach (KeyValuePair<Int32, Int32> pair in AddedObjects)
			{
				ReferenceObject addedReferenceObject = FindObject(pair);

				if (addedReferenceObject != null)
				{
					link.AddLinkedObject(addedReferenceObject);
				}
			}

			foreach (KeyValuePair<Int32, Int32> pair in DeletedObjects)
			{
				ReferenceObject deletedReferenceObject = FindObject(pair);

				if (deletedReferenceObject != null)
				{
					link.RemoveLinkedObject(deletedReferenceObject);
				}
			}
		}

		#endregion

		#region Undo/Redo helper methods

		/// <summary>
		/// Ищет объект по ключу.
		/// </summary>
		private ReferenceObject FindObject(KeyValuePair<Int32, Int32> pair)
		{
			// pair.Key is the reference id, resolved through the connection's catalog; an unknown
			// id yields null, which the callers skip.
			ReferenceInfo reference = Reference.Connection.ReferenceCatalog.Find(pair.Key);

			if (reference == null)
			{
				return null;
			}

			// A new reference instance is created from the catalog entry, and the object is looked
			// up in it by the id stored in pair.Value.
			return reference.CreateReference().Find(pair.Value);
		}

		#endregion

		public override IActionKey GetKey()
		{
			return new ToManyLinkKey(ObjectGuid, LinkGuid);
		}
	}

	#endregion

	#region ChangeParentUndoAction

	/// <summary>
	/// Orders keys by object Guid, then by new parent id. Comparing with any other key type returns
	/// -1; for example, the same Guid with parent ids 3 and 7 compares as -1.
	/// </summary>
	class ParentActionKey : IActionKey, IComparable<IActionKey>
	{
		private KeyValuePair<Guid, Int32> _data;

		public ParentActionKey(Guid objectId, Int32 newParentId)
		{
			_data = new KeyValuePair<Guid, int>(objectId, newParentId);
		}

		public Int32 CompareTo(IActionKey key)
		{
			ParentActionKey parentKey = key as ParentActionKey;
			if (parentKey == null) return -1;

			Int32 compare = _data.Key.CompareTo(parentKey._data.Key);
			if (compare == 0)
				compare = _data.Value.CompareTo(parentKey._data.Value);

			return compare;
		}
	}

	/// <summary>
	/// Описывает операцию отмены изменения родительского объекта
	/// </summary>
	class ChangeParentUndoAction : ReferenceObjectUndoAction
	{
		readonly Int32 _newParentId;
		readonly Int32 _oldParentId;

		/// <summary>
		/// If the object is being changed and its changing copy is stand-alone, the action is bound
		/// to that copy; otherwise it is bound to the object itself.
		/// </summary>
		public ChangeParentUndoAction(ReferenceObject referenceObject, ReferenceObject newParent) 
			: base(referenceObject.Changing && referenceObject.ChangingObject.StandAloneChanging ?
			referenceObject.ChangingObject : referenceObject)
		{
			// The old parent id is read from the object passed in, before the change is applied;
			// id 0 is recorded when there is no parent, and Undo then passes Reference.Find(0) to
			// SetParent.
			_oldParentId = referenceObject.Parent != null ? referenceObject.Parent.Id : 0;
			_newParentId = newParent != null ? newParent.Id : 0;
			SetName(String.Format(Texts.ChangeParent, referenceObject.ToString()));
		}

		public override void Undo()
		{
			if (ReferenceObject == null)
			{
				return;
			}

			ReferenceObject.SetParent(Reference.Find(_oldParentId));
		}

		public override void Redo()
		{
			if (ReferenceObject == null)
			{
				return;
			}

			ReferenceObject.SetParent(Reference.Find(_newParentId));
		}

		public override IActionKey GetKey()
		{
			return new ParentActionKey(ObjectGuid, _newParentId);
		}
	}

	#endregion

	#region CreateObjectUndoAction

	/// <summary>
	/// Keys creations by object Guid alone, so two creation actions match only when their Guids are
	/// equal.
	/// </summary>
	class CreateActionKey : IActionKey, IComparable<IActionKey>
	{
		private Guid _guid;

		public CreateActionKey(Guid guid)
		{
			_guid = guid;
		}

		public Int32 CompareTo(IActionKey key)
		{
			CreateActionKey createKey = key as CreateActionKey;
			if (createKey == null) return -1;

			return _guid.CompareTo(createKey._guid);
		}
	}

	/// <summary>
	/// Описыввает операцию отмены создания объекта PDM.
	/// </summary>
	class CreateObjectUndoAction : ReferenceObjectUndoAction
	{
		#region CreateObjectUndoAction()

		public CreateObjectUndoAction(ReferenceObject referenceObject)
			: base(referenceObject)
		{
			SetName(String.Format("{0} {1}", Texts.ObjectCreatingEventName, referenceObject.ToString()));
		}

		#endregion

		/// <summary>
		/// Для этого действия всегда возвращает <see langword="false"/>.
		/// </summary>
		public override bool EditLastObject
		{
			get
			{
				return false;
			}
		}

		#region Undo

		/// <summary>
		/// Производит отмену изменений.
		/// </summary>
		public override void Undo()
		{
			if (ReferenceObject == null)
			{
				return;
			}

			// Undoing a creation deletes the object.
			ReferenceObject.Delete();
		}

		#endregion

		#region Redo

		/// <summary>
		/// Повторяет изменение.
		/// </summary>
		public override void Redo()
		{
			// Redo works only by restoring the deleted object from the recycle bin, so it throws
			// InvalidOperationException when the reference group does not support one.
			if (!Reference.ParameterGroup.ReferenceGroup.SupportsRecycleBin)
			{
				throw new InvalidOperationException(String.Format(Messages.RecycleBinSupportError, Reference.ToString()));
			}

			// LoadDeleted is switched on just long enough for the Guid lookup to return a deleted
			// object, then set back to its earlier value.
			Boolean loadDeleted = Reference.LoadSettings.LoadDeleted;

			Reference.LoadSettings.LoadDeleted = true;
			ReferenceObject referenceObject = Reference.Find(ObjectGuid);
			Reference.LoadSettings.LoadDeleted = loadDeleted;

			// The object is restored only if it was found and is marked deleted; in any other case
			// Redo does nothing.
			if (referenceObject != null && referenceObject._baseObject.ObjectInfo.Deleted)
			{
				Desktop.Desktop.Restore(new List<ReferenceObject> { referenceObject }, "undo", false, 500, true);
			}
		}

		#endregion

		public override IActionKey GetKey()
		{
			return new CreateActionKey(ObjectGuid);
		}
	}

	#endregion
}
