/*
 * Builds an AccessObject from a BaseAccess, mirroring AccessItemsFactory in the reverse direction.
 * CreateFrom tests the argument against each concrete access class with successive as casts and
 * passes the first match to a private builder. The builder creates a new AccessObject and copies
 * the shared group, key, guid and inherited-from values, plus the fields of that type. EditDate is
 * not carried back. InheritedFrom is copied as stored, not recalculated.
 */
using System;

using SelroLia.DOCs.Data.Access.AccessItems;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Access.Factories
{
	#region Класс AccessObjectsFactory

	/// <summary>
	/// Класс AccessObjecelreRio содержит методы делающие формирование объекта доступа AccessObject
	/// по базовому объекту доступа
	/// </summary>
	internal static class AccessObjectsFactory
	{
		#region Методы

		/// <summary>
		/// Метод возвращает объект доступа типа AccessObject заполненный в соответствии
		/// с базовим объекто доступа передаваемым методу
		/// Указанный базовый объект доступа не должен иметь значение NULL
		/// </summary>
		/// <param name="accessObject">Базовый объект доступа</param>
		/// <returns>Объект доступа типа AccessObject</returns>
		public static AccessObject CreateFrom(BaseAccess accessObject)
		{
			// A null argument skips every cast and lands in the else branch, which throws
			// ArgumentNullException.
			if (accessObject != null)
			{
				// The casts run in a fixed order, and the first non-null result returns. If one of
				// these classes derived from another, the earlier check would claim its instances.
				ReferenceAccess reference = accessObject as ReferenceAccess;

				if (reference != null)
				{
					return CreateReferenceAccess(reference);
				}

				ReferenceObjectAccess referenceObject = accessObject as ReferenceObjectAccess;

				if (referenceObject != null)
				{
					return CreateReferenceObjectAccess(referenceObject);
				}

				SystemAccess system = accessObject as SystemAccess;

				if (system != null)
				{
					return CreateSystemAccess(system);
				}

				LinkAccess link = accessObject as LinkAccess;

				if (link != null)
				{
					return CreateLinkAccess(link);
				}

				LinkedObjectAccess linkedObject = accessObject as LinkedObjectAccess;

				if (linkedObject != null)
				{
					return CreateLinkedObjectAccess(linkedObject);
				}

				OwnerAccess owner = accessObject as OwnerAccess;

				if (owner != null)
				{
					return CreateOwnerAccess(owner);
				}

				StageAccess stage = accessObject as StageAccess;

				if (stage != null)
				{
					return CreateStageAccess(stage);
				}

				LinkedStageAccess linkedStage = accessObject as LinkedStageAccess;
				if (linkedStage != null)
				{
					return CreateLinkedStageAccess(linkedStage);
				}


				// Reached when the argument is some other BaseAccess subclass; the exception
				// carries no message identifying the type.
				throw new NotSupportedException();
			}
			else
			{
				throw new ArgumentNullException("accessObject");
			}
		}

		#endregion

		#region Создание объекта AccessObject по базовому объекту доступа заданного типа

		private static SelroLia.DOCs.Data.AccessObject CreateSystemAccess(SystemAccess accessObject)
		{
			AccessObject access = new AccessObject();

			// Only this builder assigns AccessTypeID; the others leave it at whatever a new
			// AccessObject holds.
			access.AccessTypeID = AccessTypeID.System;
			access.GroupId = accessObject.AccessGroupID;
			access.UserId = accessObject.UserID;
			access.GroupGuid = accessObject.AccessGroupGuid;
			access.InheritedFrom = accessObject.InheritedFrom;
			access.PrimaryKey = accessObject.PrimaryKey;

			return access;
		}

		private static SelroLia.DOCs.Data.AccessObject CreateStageAccess(StageAccess accessObject)
		{
			AccessObject access = new AccessObject();

			access.GroupId = accessObject.AccessGroupID;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserId = accessObject.UserID;
			access.GroupGuid = accessObject.AccessGroupGuid;
			access.InheritedFrom = accessObject.InheritedFrom;
			// Stage access carries its stage id back next to the shared fields.
			access.StageId = accessObject.StageID;

			return access;
		}

		private static SelroLia.DOCs.Data.AccessObject CreateReferenceAccess(ReferenceAccess accessObject)
		{
			AccessObject access = new AccessObject();

			access.GroupId = accessObject.AccessGroupID;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserId = accessObject.UserID;
			access.GroupGuid = accessObject.AccessGroupGuid;
			access.InheritedFrom = accessObject.InheritedFrom;
			// Reference access adds only the reference id to the shared fields.
			access.ReferenceID = accessObject.ReferenceID;

			return access;
		}

		private static SelroLia.DOCs.Data.AccessObject CreateLinkAccess(LinkAccess accessObject)
		{
			AccessObject access = new AccessObject();

			access.GroupId = accessObject.AccessGroupID;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserId = accessObject.UserID;
			access.GroupGuid = accessObject.AccessGroupGuid;
			access.InheritedFrom = accessObject.InheritedFrom;

			// LinkID goes back into LinkId, the same property that AccessItemsFactory reads for
			// link access.
			access.LinkId = accessObject.LinkID;
			access.ReferenceID = accessObject.ReferenceID;
			access.ObjectID = accessObject.ObjectID;

			return access;
		}

		private static SelroLia.DOCs.Data.AccessObject CreateOwnerAccess(OwnerAccess accessObject)
		{
			AccessObject access = new AccessObject();

			// As in the forward direction, owner access has no user id to carry.
			access.GroupId = accessObject.AccessGroupID;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.GroupGuid = accessObject.AccessGroupGuid;
			access.InheritedFrom = accessObject.InheritedFrom;
			access.ReferenceID = accessObject.ReferenceID;

			return access;
		}

		private static SelroLia.DOCs.Data.AccessObject CreateReferenceObjectAccess(ReferenceObjectAccess accessObject)
		{
			AccessObject access = new AccessObject();

			access.GroupId = accessObject.AccessGroupID;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserId = accessObject.UserID;
			access.GroupGuid = accessObject.AccessGroupGuid;
			access.InheritedFrom = accessObject.InheritedFrom;

			access.ReferenceID = accessObject.ReferenceID;
			access.ObjectID = accessObject.ObjectID;

			// AccessDirection is restored only for reference-object access.
			access.AccessDirection = accessObject.AccessDirection;

			return access;
		}

		private static SelroLia.DOCs.Data.AccessObject CreateLinkedStageAccess(LinkedStageAccess accessObject)
		{
			AccessObject access = new AccessObject();

			access.GroupId = accessObject.AccessGroupID;
			access.PrimaryKey = accessObject.PrimaryKey;
			// StageID is written back where the other builders write a user id, matching the
			// linked stage builder in AccessItemsFactory.
			access.StageId = accessObject.StageID;
			access.GroupGuid = accessObject.AccessGroupGuid;
			access.InheritedFrom = accessObject.InheritedFrom;

			access.ReferenceID = accessObject.ReferenceID;
			access.ObjectID = accessObject.ObjectID;
			// LinkID maps back to LinkTypeID, not LinkId, so a trip through both factories keeps
			// the id in the property it started in.
			access.LinkTypeID = accessObject.LinkID;

			// The X-prefixed values return to the lowercase x-prefixed fields they were read from.
			access.xReferenceID = accessObject.XReferenceID;
			access.xObjectID = accessObject.XObjectID;
			access.xAccessObjectID = accessObject.XAccessObjectID;

			return access;
		}

		private static SelroLia.DOCs.Data.AccessObject CreateLinkedObjectAccess(LinkedObjectAccess accessObject)
		{
			AccessObject access = new AccessObject();

			access.GroupId = accessObject.AccessGroupID;
			access.PrimaryKey = accessObject.PrimaryKey;
			// This builder matches the linked stage builder, except that it sets UserId where that
			// one sets StageId.
			access.UserId = accessObject.UserID;
			access.GroupGuid = accessObject.AccessGroupGuid;
			access.InheritedFrom = accessObject.InheritedFrom;

			access.ReferenceID = accessObject.ReferenceID;
			access.ObjectID = accessObject.ObjectID;
			access.LinkTypeID = accessObject.LinkID;

			access.xReferenceID = accessObject.XReferenceID;
			access.xObjectID = accessObject.XObjectID;
			access.xAccessObjectID = accessObject.XAccessObjectID;

			return access;
		}

		#endregion
	}

	#endregion
}
