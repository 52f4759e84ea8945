/*
 * Produces the SQL batches that drop and recreate a parameter group's automatically generated
 * views, appending them to a batch list supplied by the caller.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ParameterGroups
{
	public class ParameterGroupsAutoViewsGateway
	{
		public enum SourceObjectsColumnNames
		{
			SourceObject,
			LinkedReferenceId,
			LinkedObjectId
		}

		public ParameterGroupsGateway Gateway { get; }

		public ParameterGroupsAutoViewsGateway(ParameterGroupsGateway gateway)
		{
			Gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));
		}

		/// <summary>
		/// Returns without adding anything when the group does not support extended parameters.
		/// When parameterInfo is given, only the view for that parameter's table is dropped;
		/// otherwise every auto view of the group is dropped. The create batches are then appended
		/// after the drops, so the caller's list receives all drops before any creates.
		/// </summary>
		internal void BuildRecreateAutoViewsBatches(ParameterGroup group, List<Batch> batches, ExtendedParameterInfo parameterInfo = null, Int32? deletedParameterId = null)
		{
			DatabaseGateway db = Gateway.Database;

			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			if (batches == null)
			{
				throw new ArgumentNullException(nameof(batches));
			}

			if (!group.SupportsExtendedParameters)
			{
				return;
			}

			List<Batch> viewsBatches = parameterInfo != null
				? new List<Batch> { DropAutoViewsQueryBuilder.CreateDropView(db, group, parameterInfo.Table) }
				: DropAutoViewsQueryBuilder.CreateDropAll(db, group);
			CreateAutoViewsQueryBuilder.Create(db, group, parameterInfo, deletedParameterId).ForEach(createViewBatch => viewsBatches.Add(createViewBatch));
			batches.AddRange(viewsBatches);
		}
	}
}
