using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие обновления системного поля "Поддерживается фильтрация по контекстам" для древовидных справочников.
	/// </summary>
	internal class UpdateSupportsDesignContextsForHierarchyGroupsAction : SetupAction
	{
		/// <summary>
		/// Создает новый экземпляр класса обновления системного поля "Поддерживается фильтрация по контекстам" для древовидных справочников.
		/// </summary>
		public UpdateSupportsDesignContextsForHierarchyGroupsAction()
		{ }

		/// <summary>
		/// Выполнение обновления системного поля "Поддерживается фильтрация по контекстам" для древовидных справочников.
		/// </summary>
		/// <param name="session">Сессия.</param>
		protected override void Run(DatabaseSession session)
		{
			// Only editable-structure hierarchies that already support design contexts are
			// selected. Each one is re-read and saved unchanged, then its status is set again.
			var pgGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var parameterGroups = pgGateway.GetParameterGroups(SelroLia.DOCs.Data.ParameterGroupType.Reference)
				.Where(x => x.SupportsDesignContexts && x.HierarchyType == SelroLia.DOCs.Data.ParameterGroupHierarchyType.Complex)
				.ToList();

			foreach (var pg in parameterGroups)
			{
				pgGateway.SetReferenceActivityStatus(pg, null, false);
				var refreshedPg = pgGateway.GetParameterGroup(((PrimaryKey)pg.Key).Id);
				pgGateway.SaveParameterGroup(refreshedPg);
				pgGateway.SetReferenceActivityStatus(refreshedPg, null, true, false);
			}
		}

		/// <summary>
		/// Видимость действия обновления системного поля "Поддерживается фильтрация по контекстам" для древовидных справочников.
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		/// <summary>
		/// Возвращает описание действия обновления системного поля "Поддерживается фильтрация по контекстам" для древовидных справочников.
		/// </summary>
		public override string ActionComment
		{
			get { return Strings.Texts.UpdateSupportsDesignContextsForHierarchyGroupsAction; }
		}
	}
}
