using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие обновления прав доступа ссылок во всех окружениях к типовым ссылкам
	/// </summary>
	public class SetDefaultParameterGroupAccessAction : SetupAction
	{
		/// <summary>
		/// Global identifier of the standard catalogue whose master gets default access.
		/// </summary>
		private Guid _guid;

		/// <summary>
		/// Конструктор действия обновления прав доступа ссылок во всех окружениях к типовой ссылке
		/// </summary>
		/// <param name="guid">Глобальный идентификатор ссылки</param>
		public SetDefaultParameterGroupAccessAction(Guid guid)
		{
			_guid = guid;
		}

		protected override void Run(DatabaseSession session)
		{
			// The access cache must be loaded before access is written.
			AccessCache.Instance.Initialize(Database);

			var gateway = new ParameterGroupsGateway(Database, DefaultSession);
			var accessGateway = new AccessGateway(gateway);

			var group = gateway.GetParameterGroup(_guid, true);

			// If the catalogue is absent from this database, the step does nothing.
			if (group is null)
				return;

			// Default access is applied to the master group, not to the catalogue itself. If the
			// master is missing, the step throws and reports the MasterGroupId.
			var master = gateway.GetMasterGroup(group);
			if (!(master is null))
			{
				accessGateway.SetDefaultReferenceAccess(master, false);
			}
			else
			{
				throw new NullReferenceException($"reference == null ({nameof(group)}.{nameof(group.MasterGroupId)} = {group.MasterGroupId})");
			}
		}

		public override bool Visible => false;
		public override string ActionComment => string.Format(Texts.SetDefaultParameterGroupAccessAction, _guid.ToString());
	}
}
