using Autofac;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore;
using ConsoleCommons.Helpers;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DbObfuscator.Helpers
{
	internal class DdoEngine : ConsoleCommons.Helpers.Engine
	{
		public override void CreateNewTemplate(string templateFileName)
		{
			// The template file is written first, and then the base class does its own handling
			// for the same file.
			DdoSettingsFactory.Save(DdoSettingsFactory.CreateTemplate(), templateFileName);
			base.CreateNewTemplate(templateFileName);
		}

		public virtual void ProcessObfuscateDatabase(DatabaseInfo databaseInfo, DdoSettings settings)
		{
			var log = DI.Container.Resolve<ILogger>();
			var messageSender = new ConsoleMessageSender();
			DI.Container.Resolve<DdoOutputHelper>().SubscribeOutput(messageSender);

			using (var ddo = DatabaseObfuscatorFactory.Create(databaseInfo, settings, log, messageSender))
			{
				ddo.PerformDatabaseObfuscation();
			}

			messageSender.UnsubscribeOutput?.Invoke();
			messageSender.UnsubscribeOutput = null;
		}
	}
}
