/*
 * Creates a trigger by reusing DropTriggerAction and replacing its Query with a
 * CreateTriggerQueryBuilder.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class CreateTriggerAction : DropTriggerAction
	{
		#region Constructors

		public CreateTriggerAction() : base()
		{
		}

		public CreateTriggerAction(string tableName, string triggerName, bool creationMode, Query triggerBody, TriggerExecutionOrder order, TriggerDMLType dmlType)
		{
			// The builder gets null as its first argument. The table, trigger name, mode, body,
			// order and DML type are passed through unchanged.
			Query = new CreateTriggerQueryBuilder(null, tableName, triggerName, creationMode, triggerBody, order, dmlType);
		}

		#endregion
	}
}
