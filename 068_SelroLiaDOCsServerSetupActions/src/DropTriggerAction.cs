/*
 * Drops the one DML trigger named at construction by running a single drop query when Run is
 * called. The name is not checked here.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Structure;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;

	public class DropTriggerAction : SetupAction
	{
		private readonly string _triggerName;

		public DropTriggerAction(string triggerName)
		{
			_triggerName = triggerName;
		}

		protected override void Run(DatabaseSession session)
		{
			new DropTriggerQueryBuilder(Database, _triggerName, TriggerType.DML)
				.ExecuteNonQuery();
		}

		public override string ActionComment => string.Format(Strings.Texts.DropTriggerAction, _triggerName);
	}
}
