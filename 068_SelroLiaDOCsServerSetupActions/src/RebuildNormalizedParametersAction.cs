/*
 * Refreshes the cached list of existing group-index tables, then builds one batch that normalizes
 * the parameters of all groups and executes it. These steps run in that order within a single
 * call.
 */
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects;
using System.Data;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	[DatabasePlatform(DatabaseEngine.AllSupported)]
	public class RebuildNormalizedParametersAction : SetupAction
	{
		public override string Name { get; set; } = Strings.Texts.BuildNormalizeGroupParameters;

		protected override void Run(DatabaseSession session)
		{
			// Обновление списка существующих таблиц, связанных с групповыми индексами.
			TableIndexExistsCache.Instance.Reload(session.Database);

			var gateway = new NormalizedParametersGateway(session.Database, DefaultSession);
			Batch batch = gateway.GetNormalizeAllGroupsParametersBatch();
			// The whole normalization batch runs in one call with an unspecified isolation level.
			batch.Execute(null, IsolationLevel.Unspecified);
		}

		public override bool Visible => true;

		public override string ActionComment => Name;
	}
}
