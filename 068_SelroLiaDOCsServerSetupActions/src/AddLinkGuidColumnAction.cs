/*
 * Makes every existing data-log table have a nullable Guid LinkGuid column. It adds the column
 * where it is missing and alters the existing column to that definition where it is present.
 * Tables come from DataLogTableDescriptionReader, and each one is handled and executed on its own
 * rather than through a batch.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public sealed class AddLinkGuidColumnAction : SetupAction
	{
		protected override void Run(DatabaseSession session)
		{
			foreach (var table in DataLogTableDescriptionReader.GetExistsTableDescriptions(Database, true))
			{
				var checkCreate = !TableColumnsExistCache.Instance.CheckColumnExists(Database, table.DataLogTableName,
					DataLog.LinkGuid, true);
				CreateDataLogLinkGuidField(table.DataLogTableName, checkCreate);
			}
		}

		private void CreateDataLogLinkGuidField(string dataLogTableName, bool add)
		{
			var linkGuidField = new FieldInfo()
			{
				Name = DataLog.LinkGuid.EnumToString(),
				Type = ParameterTypeId.Guid,
				Nullable = true,
			};
			// Add true appends a new column; Add false alters the existing column of that name to
			// this definition.
			new AlterFieldQueryBuilder(dataLogTableName, linkGuidField, Database) { Add = add }
				.ExecuteNonQuery();
		}

		public override bool Visible => true;

		public override string Name => Strings.Texts.AddLinkGuidColumnAction;

		/// <summary>
		/// Reuses the visible Name as the action comment, so both show the same text.
		/// </summary>
		public override string ActionComment => Name;
	}
}
