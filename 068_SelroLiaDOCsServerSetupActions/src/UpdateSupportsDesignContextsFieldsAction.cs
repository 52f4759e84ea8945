using System.Linq;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие обновления системного поля "Поддерживается фильтрация по контекстам".
	/// </summary>
	internal class UpdateSupportsDesignContextsFieldsAction : SetupAction
	{
		/// <summary>
		/// Создает новый экземпляр класса действия обновления системного поля "Поддерживается фильтрация по контекстам".
		/// </summary>
		public UpdateSupportsDesignContextsFieldsAction()
		{ }

		/// <summary>
		/// Выполнение обновления системного поля "Поддерживается фильтрация по контекстам".
		/// </summary>
		/// <param name="session">Сессия.</param>
		protected override void Run(DatabaseSession session)
		{
			// Every reference group that supports configuration settings gets
			// SupportsDesignContexts turned on, hierarchies included.
			var pgGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var parameterGroups = pgGateway.GetParameterGroups(SelroLia.DOCs.Data.ParameterGroupType.Reference)
				.Where(x => x.SupportsConfigurationSettings)
				.ToList();

			foreach (var pg in parameterGroups)
			{
				pgGateway.SetReferenceActivityStatus(pg, null, false);
				// The flag is set on the freshly read group and saved before the final status
				// call, so that call sees the flag.
				var refreshedPg = pgGateway.GetParameterGroup(((PrimaryKey)pg.Key).Id);
				refreshedPg.SupportsDesignContexts = true;
				pgGateway.SaveParameterGroup(refreshedPg);
				pgGateway.SetReferenceActivityStatus(refreshedPg, null, true, false);
			}
		}

		/// <summary>
		/// Видимость действия обновления системного поля "Поддерживается фильтрация по контекстам".
		/// </summary>
		public override bool Visible
		{
			get { return false; }
		}

		/// <summary>
		/// Возвращает описание действия обновления системного поля "Поддерживается фильтрация по контекстам".
		/// </summary>
		public override string ActionComment
		{
			get { return Strings.Texts.UpdateSupportsDesignContextsFieldsAction; }
		}
	}
}
