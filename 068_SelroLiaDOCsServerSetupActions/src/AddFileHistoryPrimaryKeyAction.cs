/*
 * Gives the FilesHistory table a BigInt identity key column backed by a sequence and a primary-key
 * constraint. Each step is queued into one Batch and runs in order when Run ends. The column is
 * added only if it is missing, and a sequence is created on every server except SQL Server. On
 * Oracle every row's key is filled from the sequence. The constraint is added only if the column
 * was missing, and Oracle's column is then made not nullable.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	internal sealed class AddFileHistoryPrimaryKeyAction : SetupAction
	{
		private readonly string _tableName = SystemTables.FilesHistory.EnumToString();
		private readonly string _primaryKeyName = FilesHistory.PK.EnumToString();

		public override bool Visible => true;
		public override string ActionComment => Strings.Texts.AddFileHistoryPrimaryKeyAction;

		protected override void Run(DatabaseSession session)
		{
			bool isOracle = DatabaseServer == DatabaseServerType.Oracle;
			// When this is true the column already exists, so column and constraint creation are
			// skipped; the sequence and the Oracle steps are still queued.
			bool pkCheck = TableColumnsExistCache.Instance.CheckColumnExists(Database, _tableName, _primaryKeyName, true);

			Batch batch = new Batch(Database);
			// On Oracle the column starts nullable so it can be added to existing rows before the
			// update fills them; it is switched to not null at the end.
			FieldInfo pkInfo = new FieldInfo(){ Name = Field(_primaryKeyName), Type = ParameterTypeId.BigInt, Nullable = isOracle, Identity = true };

			if (!pkCheck)
			{
				AlterFieldQueryBuilder createPkQuery = new AlterFieldQueryBuilder(_tableName, pkInfo, Database);
				// Wrapped in an ActionQuery so the column is added when the batch reaches this
				// step, not when it is queued.
				ActionQuery action = new ActionQuery(Database, () => createPkQuery.ExecuteNonQuery(true));
				batch.AddQuery(action
					.SetQueryName("7AF6EA56-ADB4-45D0-8706-F68070FB093B"));
			}

			string sequenceName = Database.Naming.GetSequenceName(_tableName, string.Empty, "SQ_");
			batch.AddQuery(new ActionQuery(Database, () => TryCreateSequence(sequenceName)));

			if (isOracle)
			{
				batch.AddQuery(SetPrimaryKeyValue(sequenceName));
			}

			if (!pkCheck)
			{
				// The constraint name is built from the schema, server type, server version and
				// table name.
				string pkName = DbSystemObjectsNameFactory.GeneratePkConstraintName(Database.Schema, DatabaseServer, Database.ServerVersion, _tableName);

				batch.AddQuery(
					CreatePrimaryKeyQueryBuilder.Create(
						Database,
						_tableName,
						pkName,
						new[] { Field(_primaryKeyName) }));
			}

			if (isOracle)
			{
				pkInfo.Nullable = false;
				// With Add set to false the builder alters the existing column, here only to drop
				// nullability.
				batch.AddQuery(new AlterFieldQueryBuilder(_tableName, pkInfo, Database){Add = false});
			}

			batch.Execute();
		}

		/// <summary>
		/// Returns false and does nothing on SQL Server. Elsewhere it reads IncrementedMax of the
		/// key column, creates the sequence with that value and a step of 1, and attaches the
		/// sequence to the column.
		/// </summary>
		private bool TryCreateSequence(string sequenceName)
		{
			if (DatabaseServer == DatabaseServerType.SqlServer)
			{
				return false;
			}

			string pkName = Field(_primaryKeyName);
			int max = SelectQueryBuilder
				.Create(Table(_tableName), Database)
				.AddValueField(SysFunc.IncrementedMax(pkName))
				.ExecuteInt(true);

			CreateSequenceQueryBuilder
				.Create(Database, sequenceName, max, 1, true, true)
				.ExecuteNonQuery(true);

			SequencesBuilder.AttachSequenceToTableColumn(Database, _tableName, pkName, sequenceName, false);
			return true;
		}

		/// <summary>
		/// The update has no term, so it sets the key on every row; Oracle evaluates the next
		/// sequence value per row, giving each row its own number.
		/// </summary>
		private UpdateQueryBuilder SetPrimaryKeyValue(string sequenceName)
		{
			UpdateQueryBuilder query = UpdateQueryBuilder
				.Create(_tableName, Database);
			query.SetFieldValue(
				Field(_primaryKeyName),
				SequencesOracle.NextSequenceValueSql(Database, sequenceName));
			return query;
		}
	}
}
