/*
 * Converts an AccessObject into the BaseAccess subclass that matches its AccessTypeID. CreateFrom
 * rejects null and switches on the type, handing the object to one private builder per case. Each
 * builder creates a new instance and stamps it with the current local time. It then copies the
 * shared group, key and guid fields, takes the inherited-from value from the source, and adds the
 * fields of that access type. AccessObjectsFactory performs the reverse mapping.
 */
using System;


using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Access.AccessItems
{
	#region Класс AccessItemsFactory

	/// <summary>
	/// Класс AccessItemsFactory содержит методы делающие формирование базового объекта доступа (BaseAccess)
	/// по объекту доступа
	/// </summary>
	internal static class AccessItemsFactory
	{
		#region Методы

		/// <summary>
		/// Метод возвращает базовый объект доступа заполненный на основании объекта доступа переданного методу
		/// Указанный объект доступа не должен иметь значение NULL, а его тип доступа (AccesTypeID) должен быть задан
		/// </summary>
		/// <param name="accessObject">Объект доступа типа AccessObject</param>
		/// <returns>Базовый объект доступа типа BaseAccess</returns>
		public static BaseAccess CreateFrom(AccessObject accessObject)
		{
			// Null is rejected before the switch reads AccessTypeID, so callers get an
			// ArgumentNullException naming the parameter rather than a NullReferenceException.
			if (accessObject == null)
			{
				throw new ArgumentNullException("accessObject");
			}

			// Each of the eight handled values returns straight from its case, so control reaches
			// the throw below only for an unhandled value.
			switch (accessObject.AccessTypeID)
			{
				case AccessTypeID.Reference:

					return CreateReferenceAccess(accessObject);

				case AccessTypeID.Object:

					return CreateReferenceObjectAccess(accessObject);

				case AccessTypeID.System:

					return CreateSystemAccess(accessObject);

				case AccessTypeID.Link:

					return CreateLinkAccess(accessObject);

				case AccessTypeID.LinkedObjects:

					return CreateLinkedObjectAccess(accessObject);

				case AccessTypeID.Owner:

					return CreateOwnerAccess(accessObject);

				case AccessTypeID.Stage:

					return CreateStageAccess(accessObject);

				case AccessTypeID.LinkedStage:

					return CreateLinkedStageAccess(accessObject);
			}

			// The message names the offending value: a type outside the eight cases gives
			// "accessObject.AccessTypeID = " followed by that value.
			throw new NotSupportedException(string.Format("{0}.{1} = {2}", "accessObject", "AccessTypeID", accessObject.AccessTypeID));
		}

		#endregion

		#region Создание базового доступа заданного типа

		private static SystemAccess CreateSystemAccess(AccessObject accessObject)
		{
			SystemAccess access = new SystemAccess();

			// EditDate is not taken from the source; it is set to DateTime.Now (local time) when
			// the conversion runs, so two conversions of one object carry different dates.
			access.EditDate = DateTime.Now;
			access.AccessGroupID = accessObject.GroupId;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserID = accessObject.UserId;
			access.AccessGroupGuid = accessObject.GroupGuid;
			// InheritedFrom comes from a method call on the source, not a property read, so each
			// builder stores whatever CalculateInheritedFrom returns at the moment of conversion.
			access.InheritedFrom = accessObject.CalculateInheritedFrom();

			return access;
		}

		private static StageAccess CreateStageAccess(AccessObject accessObject)
		{
			StageAccess access = new StageAccess();

			access.EditDate = DateTime.Now;
			access.AccessGroupID = accessObject.GroupId;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserID = accessObject.UserId;
			access.AccessGroupGuid = accessObject.GroupGuid;
			access.InheritedFrom = accessObject.CalculateInheritedFrom();
			// Stage access adds the stage id on top of the shared fields.
			access.StageID = accessObject.StageId;

			return access;
		}

		private static ReferenceAccess CreateReferenceAccess(AccessObject accessObject)
		{
			ReferenceAccess access = new ReferenceAccess();

			access.EditDate = DateTime.Now;
			access.AccessGroupID = accessObject.GroupId;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserID = accessObject.UserId;
			access.AccessGroupGuid = accessObject.GroupGuid;
			access.InheritedFrom = accessObject.CalculateInheritedFrom();
			access.ReferenceID = accessObject.ReferenceID;

			return access;
		}

		private static LinkAccess CreateLinkAccess(AccessObject accessObject)
		{
			LinkAccess access = new LinkAccess();

			access.EditDate = DateTime.Now;
			access.AccessGroupID = accessObject.GroupId;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserID = accessObject.UserId;
			access.AccessGroupGuid = accessObject.GroupGuid;
			access.InheritedFrom = accessObject.CalculateInheritedFrom();

			// Link access carries the link, reference and object ids; here the link id comes from
			// LinkId, while the two linked builders below fill LinkID from LinkTypeID.
			access.LinkID = accessObject.LinkId;
			access.ReferenceID = accessObject.ReferenceID;
			access.ObjectID = accessObject.ObjectID;

			return access;
		}

		private static OwnerAccess CreateOwnerAccess(AccessObject accessObject)
		{
			OwnerAccess access = new OwnerAccess();

			access.EditDate = DateTime.Now;
			access.AccessGroupID = accessObject.GroupId;
			access.PrimaryKey = accessObject.PrimaryKey;
			// No UserID is assigned for owner access; only the group, key, guid, inherited value
			// and reference id are carried.
			access.AccessGroupGuid = accessObject.GroupGuid;
			access.InheritedFrom = accessObject.CalculateInheritedFrom();
			access.ReferenceID = accessObject.ReferenceID;

			return access;
		}

		private static ReferenceObjectAccess CreateReferenceObjectAccess(AccessObject accessObject)
		{
			ReferenceObjectAccess access = new ReferenceObjectAccess();

			access.EditDate = DateTime.Now;
			access.AccessGroupID = accessObject.GroupId;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserID = accessObject.UserId;
			access.AccessGroupGuid = accessObject.GroupGuid;
			access.InheritedFrom = accessObject.CalculateInheritedFrom();

			access.ReferenceID = accessObject.ReferenceID;
			access.ObjectID = accessObject.ObjectID;

			// AccessDirection is copied by this builder alone.
			access.AccessDirection = accessObject.AccessDirection;

			return access;
		}

		private static LinkedStageAccess CreateLinkedStageAccess(AccessObject accessObject)
		{
			LinkedStageAccess access = new LinkedStageAccess();

			access.EditDate = DateTime.Now;
			access.AccessGroupID = accessObject.GroupId;
			access.PrimaryKey = accessObject.PrimaryKey;
			// Linked stage access takes StageId where the other builders take UserId, and sets no
			// user id.
			access.StageID = accessObject.StageId;
			access.AccessGroupGuid = accessObject.GroupGuid;
			access.InheritedFrom = accessObject.CalculateInheritedFrom();

			access.ReferenceID = accessObject.ReferenceID;
			access.ObjectID = accessObject.ObjectID;
			access.LinkID = accessObject.LinkTypeID;

			// The X-prefixed targets are filled from the lowercase x-prefixed source values.
			access.XReferenceID = accessObject.xReferenceID;
			access.XObjectID = accessObject.xObjectID;
			access.XAccessObjectID = accessObject.xAccessObjectID;

			return access;
		}

		private static LinkedObjectAccess CreateLinkedObjectAccess(AccessObject accessObject)
		{
			LinkedObjectAccess access = new LinkedObjectAccess();

			access.EditDate = DateTime.Now;
			access.AccessGroupID = accessObject.GroupId;
			access.PrimaryKey = accessObject.PrimaryKey;
			access.UserID = accessObject.UserId;
			access.AccessGroupGuid = accessObject.GroupGuid;
			access.InheritedFrom = accessObject.CalculateInheritedFrom();

			access.ReferenceID = accessObject.ReferenceID;
			access.ObjectID = accessObject.ObjectID;
			// As in the linked stage builder, LinkID is taken from LinkTypeID; the two builders
			// differ only in copying UserId instead of StageId.
			access.LinkID = accessObject.LinkTypeID;

			access.XReferenceID = accessObject.xReferenceID;
			access.XObjectID = accessObject.xObjectID;
			access.XAccessObjectID = accessObject.xAccessObjectID;

			return access;
		}

		#endregion
	}

	#endregion
}
