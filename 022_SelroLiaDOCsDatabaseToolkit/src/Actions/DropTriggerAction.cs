/*
 * Drops a trigger by running a DropTriggerQueryBuilder against the session's database. The query
 * is attached to the database only for the duration of Run.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Structure;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class DropTriggerAction : SetupAction
	{
		/// <summary>
		/// Leaves Query unset; a subclass must assign it before Run is called.
		/// </summary>
		public DropTriggerAction()
		{
		}

		public DropTriggerAction(string triggerName, TriggerType triggerType)
		{
			Query = new DropTriggerQueryBuilder(null, triggerName, triggerType);
		}

		/// <summary>
		/// Built without a database; Run supplies one for each execution.
		/// </summary>
		protected Query Query { get; set; }

		public override bool Visible { get { return false; } }

		protected override void Run(DatabaseSession session)
		{
			try
			{
				Query.Database = session.Database;
				Query.ExecuteNonQuery();
			}
			finally
			{
				// Clearing Database in finally detaches the query even when execution throws.
				Query.Database = null;
			}
		}
	}
}
