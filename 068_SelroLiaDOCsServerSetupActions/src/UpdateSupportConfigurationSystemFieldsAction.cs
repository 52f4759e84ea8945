using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие обновления системного поля "Поддерживается выбор конфигураций".
	/// </summary>
	internal class UpdateSupportConfigurationSystemFieldsAction : SetupAction
	{
		/// <summary>
		/// Создает новый экземпляр класса обновления системного поля "Поддерживается выбор конфигураций".
		/// </summary>
		public UpdateSupportConfigurationSystemFieldsAction()
		{ }

		/// <summary>
		/// Выполнение действия обновления системного поля "Поддерживается выбор конфигураций".
		/// </summary>
		/// <param name="session">Сессия.</param>
		protected override void Run(DatabaseSession session)
		{
			// Only reference groups that support configuration settings are refreshed, and
			// editable-structure hierarchies are skipped. They are handled by
			// UpdateSupportsDesignContextsForHierarchyGroupsAction.
			var pgGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var parameterGroups = pgGateway.GetParameterGroups(SelroLia.DOCs.Data.ParameterGroupType.Reference)
				.Where(x => x.SupportsConfigurationSettings && x.HierarchyType != SelroLia.DOCs.Data.ParameterGroupHierarchyType.Complex)
				.ToList();

			foreach (var pg in parameterGroups)
			{
				pgGateway.SetReferenceActivityStatus(pg, null, false);
				// The group is read again after the first status call, so the second call works on
				// the stored state and not on the copy taken before it.
				var refreshedPg = pgGateway.GetParameterGroup(((PrimaryKey)pg.Key).Id);
				pgGateway.SetReferenceActivityStatus(refreshedPg, null, true, false);
			}
		}

		/// <summary>
		/// Возвращает описание действия обновления системного поля "Поддерживается выбор конфигураций".
		/// </summary>
		public override string ActionComment
		{
			get { return Strings.Texts.UpdateSupportConfigurationSystemFieldsAction; }
		}
	}
}
