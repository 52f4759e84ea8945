/*
 * Loads server event handlers from a file into the database through the server tasks gateway. The
 * file is opened read-only, and other readers may share it.
 */
using System.IO;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class ImportServerEventAction : SetupAction
	{
		private readonly string _filePath;

		public ImportServerEventAction(string filePath)
		{
			_filePath = filePath;
		}

		protected override void Run(DatabaseSession session)
		{
			// A missing file is not an error; the action then does nothing.
			if (!File.Exists(_filePath))
				return;

			var gateway = new ServerTasksGateway(session.Database, DefaultSession);

			using (var stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				gateway.ImportEventHandlers(stream);
			}
		}

		public override bool Visible => false;
		public override string ActionComment => string.Format(Strings.Texts.ImportServerEventAction, _filePath);
	}
}
