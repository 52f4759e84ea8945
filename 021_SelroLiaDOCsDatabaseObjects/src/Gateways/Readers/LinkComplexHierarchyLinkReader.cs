/*
 * Adds a link's complex hierarchy group columns to the query under the reader's read actions: all
 * system parameters except Id, then every regular and extended parameter, with no per-parameter
 * filter.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal sealed class LinkComplexHierarchyLinkReader : BaseLinkComplexHierarchyLinkReader
	{
		public LinkComplexHierarchyLinkReader(LinkReader reader) : base(reader)
		{
		}

		protected override void AddHierarchyFields(SelectQueryBuilder query, ParameterGroup hierarchyGroup)
		{
			foreach (var p in hierarchyGroup.SystemParameters)
			{
				if (p == SystemFields.Id)
					continue;

				BaseReferenceDataReader.AddHierarchyParameter(p, hierarchyGroup, query, _readActions);
			}

			ParameterGroupAddParameters.AddGroupParameters(hierarchyGroup, query, _readActions);
			ParameterGroupAddParameters.AddGroupExtendedParameters(hierarchyGroup, query, _readActions);
		}
	}
}
