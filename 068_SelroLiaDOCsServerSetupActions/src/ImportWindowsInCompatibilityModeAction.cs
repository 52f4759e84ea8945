using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Импортирует из файла конфигурации установки список окон, работающих в режиме совместимости.
	/// </summary>
	public class ImportWindowsInCompatibilityModeAction : SetupAction
	{
		/// <summary>
		/// This window is treated specially. It is excluded only on a new installation and is never
		/// added, so an existing setting for it is kept during an upgrade.
		/// </summary>
		private static readonly Guid _technologicalProcessGuid = new Guid("353A49AC-569E-477C-8D65-E2C49E25DFEB");

		private readonly String _fileName;
		private readonly Boolean _newInstallation;

		/// <summary>
		/// Инициализирует новый экземпляр для заданной папки конфигурации установки.
		/// </summary>
		/// <param name="setupConfigurationPath">Путь к папке конфигурации установки.</param>
		/// <param name="configuration">Конфигурация установки.</param>
		public ImportWindowsInCompatibilityModeAction(String setupConfigurationPath, SetupConfiguration configuration)
		{
			_fileName = Path.Combine(setupConfigurationPath, "WindowsInCompatibilityMode.xml");
			// A database version of 0 means the database is being created rather than upgraded.
			_newInstallation = configuration.Context.DatabaseVersion == 0;
		}

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			XDocument document = XDocument.Load(_fileName);
			List<Guid> excludedWindows = new List<Guid>();
			List<Guid> includedWindows = new List<Guid>();

			foreach (XElement window in document.Root.Descendants("Window"))
			{
				XAttribute guidAttribute = window.Attribute("Guid");
				// Window elements with a missing or unparseable Guid attribute are skipped
				// silently.
				if (guidAttribute == null || !Guid.TryParse(guidAttribute.Value, out Guid windowGuid))
					continue;

				if (windowGuid.Equals(_technologicalProcessGuid))
				{
					if (_newInstallation)
						excludedWindows.Add(windowGuid);
				}
				else if (window.Attribute("Excluded")?.Value == Boolean.TrueString)
					excludedWindows.Add(windowGuid);
				else
					includedWindows.Add(windowGuid);
			}

			// A file with no usable entries leaves the stored list untouched.
			if (excludedWindows.Count == 0 && includedWindows.Count == 0)
				return;

			WindowsInCompatibilityModeGateway gateway = new WindowsInCompatibilityModeGateway(Database, DefaultSession);
			List<Guid> windows = gateway.GetWindowsInCompatibilityModeGuids();
			// The list is written back only when it actually changed, and the windows already
			// stored that the file does not mention are kept.
			Boolean changed = false;

			foreach (Guid windowGuid in excludedWindows)
			{
				if (windows.Contains(windowGuid))
				{
					changed = true;
					windows.Remove(windowGuid);
				}
			}

			foreach (Guid windowGuid in includedWindows)
			{
				if (!windows.Contains(windowGuid))
				{
					changed = true;
					windows.Add(windowGuid);
				}
			}

			if (changed)
				gateway.SetWindowsInCompatibilityMode(windows);
		}

		/// <summary>
		/// Возвращает или задает булево значение, показывающее нужно ли отображать данное действие.
		/// </summary>
		public override Boolean Visible
		{
			get { return false; }
		}

		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override String ActionComment
		{
			get { return ServerResources.Strings.Texts.ImportWindowsInCompatibilityModeAction; }
		}
	}
}
