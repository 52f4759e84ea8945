/*
 * Turns an AccessObject, and optionally its previous state, into an AccessObjectXmlDescription for
 * the data log. Numeric ids are translated to GUIDs through gateways and readers, and each id of 0
 * maps to Guid.Empty. Several fields hold the display value, the new raw value and the old raw
 * value together. GetReferenceGuid opens its own default database and session, and the other
 * lookups use the caller's database.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Logging.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription.DataLog.Access
{
	internal static class AccessObjectXmlDescriptionConverter
	{
		/// <summary>
		/// oldAccessObject may be null, and then the old values fall back to 0 for the group, -1
		/// for user and object, and the new value for the access direction.
		/// </summary>
		internal static AccessObjectXmlDescription FromAccessObject(AccessObject srcAccessObject, AccessObject oldAccessObject, DatabaseGateway database, ClientSessionData clientSession)
		{
			if (srcAccessObject == null)
				throw new ArgumentNullException("srcAccessObject");

			var accessGroupGuid = System.Guid.Empty;
			// A StageId of 0 or less leaves the stage GUID empty.
			if (srcAccessObject.StageId > 0)
			{
				var stageGateway = new SchemeStageGateway(database, clientSession);
				accessGroupGuid = stageGateway.GetStage(new GuidKey(srcAccessObject.StageId)).Key.Guid;
			}

			var srcStartDate = srcAccessObject.StartDate;
			// An old start date equal to DatabaseValuesManager.DefaultMinDateTime becomes null, so
			// the placeholder is not logged as a real date; the pattern is false for a null date,
			// which then stays null. For example, an old object whose StartDate equals
			// DefaultMinDateTime logs null as the old value.
			var oldStartDate = oldAccessObject?.StartDate is DateTime dateTime && dateTime == DatabaseValuesManager.DefaultMinDateTime
				? null
				: oldAccessObject?.StartDate;

			var srcEndDate = srcAccessObject.EndDate;
			var oldEndDate = oldAccessObject?.EndDate is DateTime dateTime2 && dateTime2 == DatabaseValuesManager.DefaultMaxDateTime
				? null
				: oldAccessObject?.EndDate;

			// IsNew is true when PrimaryKey is 0 or less. Missing dates are written as empty
			// strings in the display part of StartDate and EndDate.
			var updateAccessObject = new AccessObjectXmlDescription
			{
				IsNew = srcAccessObject.PrimaryKey <= 0,
				AccessTypeID = srcAccessObject.AccessTypeID.EnumToString(),
				AccessGroupGuid = new AccessObjectXmlDescription.ValueElement<Guid, System.Int32>(
					srcAccessObject.GroupGuid,
					srcAccessObject.GroupId,
					oldAccessObject?.GroupId ?? 0
				),
				UserGuid = new AccessObjectXmlDescription.ValueElement<Guid, System.Int32>(
					UsersReader.GetUserGuid(srcAccessObject.UserId),
					srcAccessObject.UserId,
					oldAccessObject?.UserId ?? -1
				),
				ReferenceGuid = GetReferenceGuid(srcAccessObject.ReferenceID),
				ObjectGuid = new AccessObjectXmlDescription.ValueElement<Guid, System.Int32>(
					GetObjectGuid(srcAccessObject.ReferenceID, srcAccessObject.ObjectID, database),
					srcAccessObject.ObjectID,
					oldAccessObject?.ObjectID ?? -1
				),
				StageGuid = accessGroupGuid,
				LinkTypeGuid = GetReferenceGuid(srcAccessObject.LinkTypeID),
				LinkGuid = GetObjectGuid(srcAccessObject.LinkTypeID, srcAccessObject.LinkId, database),
				AccessDirection = new AccessObjectXmlDescription.ValueElement<System.String, System.Int32>(
					srcAccessObject.AccessDirection.EnumToString(),
					(System.Int32) srcAccessObject.AccessDirection,
					(System.Int32) (oldAccessObject?.AccessDirection ?? srcAccessObject.AccessDirection)
				),
				xAuthorGuid = UsersReader.GetUserGuid(srcAccessObject.xAuthorID),
				xReferenceGuid = GetReferenceGuid(srcAccessObject.xReferenceID),
				xObjectGuid = GetObjectGuid(srcAccessObject.xReferenceID, srcAccessObject.xObjectID, database),
				xReferenceAuthorGroupGuid = GetAccessGroupGuid(srcAccessObject.xReferenceAuthorGroupID, database, clientSession),

				StartDate = new AccessObjectXmlDescription.ValueElement<String, DateTime?>(
					srcStartDate.HasValue ? srcStartDate.Value.ToString() : "",
					srcStartDate,
					oldStartDate
				),
				EndDate = new AccessObjectXmlDescription.ValueElement<String, DateTime?>(
					srcEndDate.HasValue ? srcEndDate.Value.ToString() : "",
					srcEndDate,
					oldEndDate
				),
				
				Delete = srcAccessObject.Delete,
				InheritedFrom = srcAccessObject.CalculateInheritedFrom().EnumToString()
			};

			return updateAccessObject;
		}

		/// <summary>
		/// Id 0 gives Guid.Empty, and a group the gateway cannot find throws NullReferenceException
		/// rather than returning empty.
		/// </summary>
		private static Guid GetAccessGroupGuid(int accessGroupId, DatabaseGateway database, ClientSessionData clientSession)
		{
			if (accessGroupId == 0)
				return System.Guid.Empty;

			var accessGroupGateway = new AccessGateway(database, clientSession);
			var accessGroup = accessGroupGateway.GetGroup(new GuidKey(accessGroupId)) ?? throw new NullReferenceException("GetGroup");
			return accessGroup.Key.Guid;
		}

		/// <summary>
		/// Either id being 0 gives Guid.Empty; the parameter group is looked up with a null
		/// session.
		/// </summary>
		private static Guid GetObjectGuid(int referenceId, int objectId, DatabaseGateway database)
		{
			if (referenceId == 0 || objectId == 0)
				return System.Guid.Empty;

			var groupsGateway = new ParameterGroupsGateway(database, null);

			var parameterGroup = groupsGateway.GetParameterGroup(referenceId, true);

			return RecordsIdReader.GetObjectGuidById(database, parameterGroup, false, objectId);
		}

		/// <summary>
		/// Each call opens and disposes its own default gateway and session, apart from the
		/// caller's database, and one conversion calls it three times.
		/// </summary>
		private static Guid GetReferenceGuid(int referenceId)
		{
			if (referenceId == 0)
				return System.Guid.Empty;

			using (var database = DatabaseGateway.CreateDefaultGateway(false))
			{
				using (var session = database.CreateSession())
				{
					var referenceGuid = new ParameterGroupsGateway(session.Database, null).GetParameterGroup(referenceId, true).Key.Guid;

					return referenceGuid;
				}
			}
		}
	}
}
