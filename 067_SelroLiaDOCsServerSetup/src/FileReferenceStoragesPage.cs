/*
 * Lets the user edit the list of file reference storages that is saved into the setup
 * configuration. Initialize must run first: it creates the binding list that the grid shows and
 * that LoadSettings and SaveSettings use. Loading and saving both drop duplicate storages, by the
 * type's own equality. BeforeShow refreshes the list through FillStorages before the page appears.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.XtraWizard;
using SelroLia.DOCs.Database.Serializers;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.ServerSetup
{
	public sealed partial class MainForm
	{
		#region Класс FileReferenceStoragesPage

		/// <summary>
		/// Настройка хранилищ файловых ссылок.
		/// </summary>
		private partial class FileReferenceStoragesPage : SetupWizardPage
		{
			#region Конструктор

			public FileReferenceStoragesPage(MainForm owner) : base(owner)
			{
			}

			#endregion

			#region Свойства

			public BindingList<FileReferenceStorage> Storages { get; private set; }

			private String _fileServerAddress;
			public Boolean StoragesEmpty {get; set;} = true;

			public override BaseWizardPage Page {get {return MainForm._wpFileReferenceStorages;}}
			public override PageType Type {get {return PageType.FileReferenceStorages;}}
			public override Boolean Visible {get {return !MainForm.CustomSetup && Pages.Welcome.SetupDatabase;}}

			#endregion

			#region Методы

			public override void LoadSettings(SetupConfiguration settings)
			{
				// Clearing first makes repeated loads replace the list instead of adding to it.
				Storages.Clear();
				settings.FileReferenceStorages.ForEach(storage =>
				{
					// Duplicates in the configuration are skipped, so each equal storage shows
					// once in the grid.
					if (!Storages.Contains(storage))
					{
						Storages.Add(storage);

						SetupLogger.NLog.Trace($" Добавлен раздел:                 '{storage.Name}' ('{storage.FileServerStorage}')");
					}
				});
			}

			public override void SaveSettings(SetupConfiguration settings)
			{
				// Distinct removes duplicates the user added in the grid before the list is
				// stored.
				settings.FileReferenceStorages = Storages.Distinct().ToList();
			}

			public override void Initialize()
			{
				// Binding the grid to this list makes edits in the grid update Storages directly.
				Storages       = new BindingList<FileReferenceStorage>();
				MainForm._frsGridControl.DataSource = Storages;
			}

			public override Boolean BeforeShow()
			{
				FillStorages();

				return base.BeforeShow();
			}

			#endregion
		}

		#endregion
	}
}
