/*
 * Lists the physical table indexes of a reference for administrators. Each raw server index is
 * wrapped in a TableIndex bound to the reference's parameter group. The synchronous and
 * asynchronous methods follow the same order: null check, admin check, load the group description,
 * fetch indexes by the group Id, then wrap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Structure.Indexes
{
	public static class ReferenceIndexManager
	{
		public static List<TableIndex> GetIndexes(ReferenceInfo referenceInfo)
		{
			if (referenceInfo == null)
			{
				throw new ArgumentNullException(nameof(referenceInfo));
			}

			// Access is checked before any server request, so non-administrators cause no index
			// query.
			if (!referenceInfo.Connection.IsAdministrator)
			{
				throw new AccessDeniedException(Messages.NoRightsAdmin, FaultType.AccessDenied);
			}

			var referenceGroup = referenceInfo.Description;

			var indexes =

				from ti in referenceInfo.Connection.Server.GetIndexes(referenceGroup.Id)

				select new TableIndex(referenceGroup, ti);

			// ToList runs every TableIndex constructor here. An index whose GroupId cannot be
			// found in the structure therefore throws ArgumentException from this call, not later.
			return indexes.ToList();
		}

		public static async ValueTask<List<TableIndex>> GetIndexesAsync(ReferenceInfo referenceInfo, CancellationToken token = default)
		{
			if (referenceInfo == null)
			{
				throw new ArgumentNullException(nameof(referenceInfo));
			}

			if (!referenceInfo.Connection.IsAdministrator)
			{
				throw new AccessDeniedException(Messages.NoRightsAdmin, FaultType.AccessDenied);
			}

			// The description is awaited rather than read from the Description property, so
			// loading it does not block the caller.
			var referenceGroup = await referenceInfo.GetDescriptionAsync(token).ConfigureAwait(false);

			var indexes =

				from ti in await referenceInfo.Connection.Server.GetIndexesAsync(referenceGroup.Id, token).ConfigureAwait(false)

				select new TableIndex(referenceGroup, ti);

			return indexes.ToList();
		}
	}
}
