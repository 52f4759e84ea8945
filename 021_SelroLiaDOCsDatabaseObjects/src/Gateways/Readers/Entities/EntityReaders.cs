/*
 * Chooses and builds the entity reader for a load request. Both factory methods reject a null
 * settings or session, build a ParameterGroupsGateway from the session's database and session
 * data, and pass it to the reader. Create also loads the master group and picks a reader by its
 * hierarchy type, while CreateLink always builds an EntityLinkReader.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Entities
{
	public static class EntityReaders
	{
		public static EntityReferenceObjectReader Create(EntityLoadSettings settings, SessionContext sessionContext, bool countOnlyMode = false)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			if (sessionContext == null)
			{
				throw new ArgumentNullException(nameof(sessionContext));
			}

			var groupsGateway = new ParameterGroupsGateway(sessionContext.Database, sessionContext.SessionData);
			var group = groupsGateway.GetParameterGroup(settings.MasterGroupId, true, true, true);

			// A simple hierarchy gets EntitySimpleHierarchyReader and a complex one gets
			// EntityComplexHierarchyReader; any other type gets EntityListReader.
			return group.HierarchyType switch
			{
				ParameterGroupHierarchyType.Simple => new EntitySimpleHierarchyReader(settings, countOnlyMode, groupsGateway, sessionContext),
				ParameterGroupHierarchyType.Complex => CreateComplex(settings, sessionContext, countOnlyMode, groupsGateway),
				_ => new EntityListReader(settings, countOnlyMode, groupsGateway, sessionContext),
			};
		}

		private static EntityComplexHierarchyReader CreateComplex(EntityLoadSettings settings, SessionContext sessionContext, bool countOnlyMode, ParameterGroupsGateway groupsGateway)
		{
			var ids = settings.ObjectIds?.TakeIList();

			// With no object ids the reader uses a parent id of 0.
			return ids == null
				? new EntityComplexHierarchyReader(settings, countOnlyMode, groupsGateway, sessionContext)
				: new EntityComplexHierarchyReader(settings, countOnlyMode, ids, groupsGateway, sessionContext);
		}

		public static EntityLinkReader CreateLink(EntityLoadSettings settings, IReadOnlyCollection<Int32> masterIds,
			List<Int32> linkPath, SessionContext sessionContext, bool countOnlyMode = false)
		{
			if (settings == null)
			{
				throw new ArgumentNullException(nameof(settings));
			}

			if (sessionContext == null)
			{
				throw new ArgumentNullException(nameof(sessionContext));
			}

			var groupsGateway = new ParameterGroupsGateway(sessionContext.Database, sessionContext.SessionData);

			// The link path is checked in the EntityLinkReader constructor.
			return new EntityLinkReader(settings, countOnlyMode, masterIds, linkPath, groupsGateway, sessionContext);
		}
	}
}
