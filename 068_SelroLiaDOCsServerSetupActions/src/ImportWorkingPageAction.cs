using System;
using System.IO;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Импортирует рабочую страницу из файла.
	/// </summary>
	public class ImportWorkingPageAction : SetupAction
	{
		private readonly String _filePath;

		/// <summary>
		/// Инициализирует новый экземпляр с заданным путём к файлу рабочей страницы.
		/// </summary>
		/// <param name="filePath">Путь к файлу рабочей страницы.</param>
		public ImportWorkingPageAction(String filePath)
		{
			_filePath = filePath;
		}

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			WorkingPagesGateway gateway = new WorkingPagesGateway(session.Database, DefaultSession);
			// File errors, such as a missing file, propagate and fail the action. The stream is
			// closed before the base Run is called.
			using (Stream stream = File.OpenRead(_filePath))
				gateway.Import(stream);

			// The base implementation runs after the import, so whatever it does happens once the
			// page is in the database.
			base.Run(session);
		}

		/// <summary>
		/// Возвращает строковое представление действия.
		/// </summary>
		public override String ToString()
		{
			// The path goes into the resource format string as argument {0}.
			return String.Format(ServerResources.Strings.Texts.ImportWorkingPageAction, _filePath);
		}

		/// <summary>
		/// Возвращает или задает булево значение, показывающее нужно ли отображать данное действие.
		/// </summary>
		public override Boolean Visible
		{
			get { return false; }
		}
	}
}
