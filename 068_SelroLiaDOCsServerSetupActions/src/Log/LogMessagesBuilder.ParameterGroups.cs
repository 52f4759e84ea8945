/*
 * Builds a localized table-not-found log message for a parameter group and picks the resource
 * template by the group's type. Each template gets the caller's additional text, the group's table
 * name and its caption, in that order.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerSetup.Actions.Properties;

namespace SelroLia.DOCs.ServerSetup.Actions.Log
{
	using Resources = SelroLia.DOCs.ServerSetup.Actions.Properties.Resources;

	internal static partial class LogMessagesBuilder
	{
		public static class ParameterGroups
		{
			public static string BuildTableNotFoundMessage(ParameterGroup parameterGroup, string additionInfo)
			{
				// Both arguments are validated before the group's caption or table name is read.
				ArgumentsValidator.ThrowIfParameterGroupIsNull(parameterGroup, null);
				ArgumentsValidator.ThrowIfStringIsNull(additionInfo, nameof(additionInfo));

				var groupName = parameterGroup.GetCaption();
				var tableName = parameterGroup.TableName;

				string message;
				// Reference, Table, TableOneToMany, HierarchyTable and Link groups each have their
				// own template.
				switch (parameterGroup.GroupType)
				{
					case ParameterGroupType.Reference:
						message = string.Format(Resources.ReferenceTableNotFound, additionInfo, tableName, groupName);
						break;

					case ParameterGroupType.Table:
						message = string.Format(Resources.ParameterGroupTableNotFound, additionInfo, tableName, groupName);
						break;

					case ParameterGroupType.TableOneToMany:
						message = string.Format(Resources.Link1NTableNotFound, additionInfo, tableName, groupName);
						break;

					case ParameterGroupType.HierarchyTable:
						message = string.Format(Resources.HirarchyTableNotFound, additionInfo, tableName, groupName);
						break;

					case ParameterGroupType.Link:
						message = string.Format(Resources.LinkTableNotFound, additionInfo, tableName, groupName);
						break;

					// Any other group type falls back to a generic template that gets only the
					// additional text and the table name, with no group caption.
					default:
						message = string.Format(Resources.TableNotFound, additionInfo, tableName);
						break;
				}

				return message;
			}
		}
	}
}
