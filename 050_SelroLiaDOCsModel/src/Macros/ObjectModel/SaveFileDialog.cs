using System;
using System.ComponentModel.Design;
using System.IO;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using Filter = SelroLia.DOCs.Model.Search.Filter;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Диалог сохранения файлов
	/// </summary>
	[TypeInfo(Language.EN, @"Save File Dialog")]
	public class SaveFileDialog : MarshalByRefObject
	{
		/// <summary>
		/// Every property and method forwards to this dialog, which the macro context creates; this
		/// wrapper holds no state of its own.
		/// </summary>
		readonly ISaveFileDialog _saveFileDialog;

		/// <summary>
		/// Создает экземпляр класса
		/// </summary>
		public SaveFileDialog(MacroContext context, string caption = null)
		{
			// The dialog is created before the caption is set, so the caption can be applied to it
			// straight away.
			_saveFileDialog = context.CreateSaveFileDialog();
			// A null or empty caption leaves the dialog's own default caption in place.
			if (!string.IsNullOrEmpty(caption))
				_saveFileDialog.Caption = caption;
			// Registration happens last, so the context only sees an instance whose dialog already
			// exists.
			context.Register(this);
		}

		/// <summary>
		/// Заголовок диалога
		/// </summary>
		[Info(Language.EN, @"Caption")]
		public string Caption
		{
			get => _saveFileDialog.Caption;
			set => _saveFileDialog.Caption = value;
		}

		/// <summary>
		/// Папка по умолчанию
		/// </summary>
		[Info(Language.EN, @"Initial Directory")]
		public string InitialDirectory
		{
			get => _saveFileDialog.InitialDirectory;
			set => _saveFileDialog.InitialDirectory = value;
		}

		/// <summary>
		/// Возвращает или задает тип фильтра файлов, который отображается в диалоговом окне.
		/// </summary>
		[Info(Language.EN, @"Filter Index")]
		public int FilterIndex
		{
			// The index is passed through as given; this wrapper checks no range and does no
			// conversion.
			get => _saveFileDialog.FilterIndex;
			set => _saveFileDialog.FilterIndex = value;
		}

		/// <summary>
		/// Возвращает или задает текущий фильтр имени файла, который определяет варианты, предлагаемые в диалоговом окне «Сохранить как» или «Открыть».
		/// </summary>
		[Info(Language.EN, @"Filter")]
		public string Filter
		{
			get => _saveFileDialog.Filter;
			set => _saveFileDialog.Filter = value;
		}

		/// <summary>
		/// Имена выбранных файлов
		/// </summary>
		[Info(Language.EN, @"File Names")]
		public string[] FileNames => _saveFileDialog.FileNames;

		/// <summary>
		/// Имя выбранного файла
		/// </summary>
		[Info(Language.EN, @"File Name")]
		public string FileName
		{
			get => _saveFileDialog.FileName;
			set => _saveFileDialog.FileName = value;
		}
		 
		/// <summary>
		/// Возвращает или задает значение, определяющее, выдает ли диалоговое окно предупреждение, если пользователь указывает недопустимые символы или зарезервированное слово в имени файла.
		/// </summary>
		[Info(Language.EN, @"Validate Names")]
		public bool ValidateNames
		{
			get => _saveFileDialog.ValidateNames;
			set => _saveFileDialog.ValidateNames = value;
		}

		/// <summary>
		/// Возвращает или задает значение, указывающее, выполняет ли диалоговое окно автоматическое добавление расширения к имени файла при отсутствии расширения.
		/// </summary>
		[Info(Language.EN, @"Add Extension")]
		public bool AddExtension
		{
			get => _saveFileDialog.AddExtension;
			set => _saveFileDialog.AddExtension = value;
		}

		/// <summary>
		/// Возвращает или задает расширение файла, используемого по умолчанию.
		/// </summary>
		[Info(Language.EN, @"Default Ext")]
		public string DefaultExt
		{
			get => _saveFileDialog.DefaultExt;
			set => _saveFileDialog.DefaultExt = value;
		}

		/// <summary>
		/// Возвращает или задает значение, предлагающее пользователю создать файл с указанным именем, если файл не существует.
		/// </summary>
		[Info(Language.EN, @"Create Prompt")]
		public bool CreatePrompt
		{
			get => _saveFileDialog.CreatePrompt;
			set => _saveFileDialog.CreatePrompt = value;
		}

		/// <summary>
		/// Возвращает или задает значение, выдающее сообщение об опасности, если указанный пользователем файл уже существует. Это свойство преимущественно используется в диалоговых окнах «Открыть» и «Сохранить как».
		/// </summary>
		[Info(Language.EN, @"Overwrite Prompt")]
		public bool OverwritePrompt
		{
			get => _saveFileDialog.OverwritePrompt;
			set => _saveFileDialog.OverwritePrompt = value;
		}

		/// <summary>
		/// Открывает файл, выбранный пользователем.
		/// </summary>
		[Info(Language.EN, @"Open File")]
		public Stream OpenFile()
		{
			// Opens whatever file the dialog currently holds as selected, so this is meant to be
			// called after Show has returned true.
			return _saveFileDialog.OpenFile();
		}

		/// <summary>
		/// Показывает диалог.
		/// </summary>
		[Info(Language.EN, @"Show")]
		public bool Show()
		{
			// The true or false result comes straight from the underlying dialog.
			return _saveFileDialog.Show();
		}
	}
}
