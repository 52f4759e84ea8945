/*
 * Adds hierarchy columns for the reader that EntityLinkReader.CreateHierarchyLinkReader returns.
 * It follows the same parameter rules as EntityComplexHierarchyReader.AddHierarchyFields, but
 * starts with the hierarchy link id instead of the object id. It writes straight into the shared
 * _readActions, without adding a table or a separate action group.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Entities
{
	internal sealed class EntityLinkComplexHierarchyLinkReader : BaseLinkComplexHierarchyLinkReader
	{
		public EntityLinkComplexHierarchyLinkReader(EntityLinkReader reader)
			: base(reader)
		{
		}

		protected override void AddHierarchyFields(SelectQueryBuilder query, ParameterGroup hierarchyGroup)
		{
			AddHierarchyParameter(SystemFields.HierarchyLinkId, hierarchyGroup, query, _readActions);
			AddHierarchyParameter(SystemFields.ParentId, hierarchyGroup, query, _readActions);
			AddHierarchyParameter(SystemFields.InheritanceLevel, hierarchyGroup, query, _readActions);

			if (Settings.HierarchyParameters != null)
			{
				foreach (var parameterId in Settings.HierarchyParameters)
				{
					if (parameterId < 0)
					{
						// Same negative-id rule and exclusion set as EntityComplexHierarchyReader,
						// so a requested HierarchyLinkId, ParentId or InheritanceLevel is not
						// added twice.
						var systemField = (SystemFields)(-parameterId);

						if (!EntityComplexHierarchyReader.SystemParameters.Contains(systemField)
						&& hierarchyGroup.SystemParameters.Contains(systemField))
						{
							AddHierarchyParameter(systemField, hierarchyGroup, query, _readActions);
						}

						continue;
					}

					var parameterInfo = hierarchyGroup.Parameters.Find(parameterId);

					if (parameterInfo == null)
					{
						continue;
					}

					EntityReferenceObjectReader.AppendParameter(parameterInfo, hierarchyGroup, query, _readActions);
				}
			}
		}
	}
}
