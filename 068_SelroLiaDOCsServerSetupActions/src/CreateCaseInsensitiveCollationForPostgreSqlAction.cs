using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Constraints;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects.Gateways;

using RdbResources = SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие <see cref="SetupAction"/>, которое создаёт не зависящий от регистра символов на уровне сопоставления.
	/// </summary>
	internal sealed class CreateCaseInsensitiveCollationForPostgreSqlAction : SetupAction
	{
		/// <summary>
		/// Метод выполняет действие на сервере.
		/// </summary>
		/// <param name="session">Сессия подключения к базе данных.</param>
		protected override void Run(DatabaseSession session)
		{
            // This runs unconditionally on whatever database is set. Other engines depend on the
            // toolkit's own handling.
            PostgreDbToolkit.CreateCaseInsensitiveCollation(Database);
        }
	}
}
