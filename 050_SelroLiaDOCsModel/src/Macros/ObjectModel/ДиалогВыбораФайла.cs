/*
 * Gives macros Russian-named members over the base file dialog. Every property and both methods
 * forward unchanged to the base member whose name the attribute's Key records, such as
 * "AddExtension" for ДобавитьРасширение. Defaults, validation and the dialog's behaviour therefore
 * all come from the base class. ИмяФайла and ИменаФайлов only get, so macros can read the chosen
 * names through them but cannot set them.
 */
using System.Windows.Forms;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	[TypeInfo( Language.RU, "Диалог выбора файла", Key = nameof( OpenFileDialog ) )]
	public class ДиалогВыбораФайла : OpenFileDialog
	{
		/// <summary>
		/// The optional caption is handed straight to the base constructor. When a macro omits it,
		/// null is passed.
		/// </summary>
		public ДиалогВыбораФайла( MacroContext context, string заголовок = null ) : base( context, заголовок )
		{
		}

		#region ДобавитьРасширение : bool { get; set; }

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Добавить расширение", Key = nameof( AddExtension ) )]
		public bool ДобавитьРасширение
		{
			get { return AddExtension; }
			set { AddExtension = value; }
		}

		#endregion

		#region Заголовок : string { get; set; }

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Заголовок", Key = nameof( Caption ) )]
		public string Заголовок
		{
			get { return Caption; }
			set { Caption = value; }
		}

		#endregion

		#region РасширениеПоУмолчанию

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Расширение по умолчанию", Key = nameof( DefaultExt ) )]
		public string РасширениеПоУмолчанию
		{
			get { return DefaultExt; }
			set { DefaultExt = value; }
		}

		#endregion

		#region ИмяФайла : string { get; }

		/// <summary>
		/// Read-only wrapper over FileName. It returns whatever the base holds, and it does not
		/// check whether Показать has been called.
		/// </summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Имя файла", Key = nameof( FileName ) )]
		public string ИмяФайла
		{
			get { return FileName; }
		}

		#endregion

		#region ИменаФайлов : string[] { get; }

		/// <summary>
		/// Read-only wrapper that returns the base FileNames value as is.
		/// </summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Имена файлов", Key = nameof( FileNames ) )]
		public string[] ИменаФайлов
		{
			get { return FileNames; }
		}

		#endregion

		#region Фильтр : string { get; set; }

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Фильтр", Key = nameof( Filter ) )]
		public string Фильтр
		{
			get { return Filter; }
			set { Filter = value; }
		}

		#endregion

		/// <summary>
		/// Unlike its neighbours, this property sits outside any region block. It passes the int
		/// straight to FilterIndex, with no range check at this level.
		/// </summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Индекс фильтра", Key = nameof( FilterIndex ) )]
		public int ИндексФильтра
		{
			get { return FilterIndex; }
			set { FilterIndex = value; }
		}

		#region НачальнаяПапка : string { get; set; }

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Начальная папка", Key = nameof( InitialDirectory ) )]
		public string НачальнаяПапка
		{
			get { return InitialDirectory; }
			set { InitialDirectory = value; }
		}

		#endregion

		#region МножественныйВыбор : bool { get; set; }

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Множественный выбор", Key = nameof( MultipleSelect ) )]
		public bool МножественныйВыбор
		{
			get { return MultipleSelect; }
			set { MultipleSelect = value; }
		}

		#endregion

		#region ПоддержкаСоставныхРасширений : bool { get; set; }

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Поддержка составных расширений", Key = nameof( SupportMultiDottedExtensions ) )]
		public bool ПоддержкаСоставныхРасширений
		{
			get { return SupportMultiDottedExtensions; }
			set { SupportMultiDottedExtensions = value; }
		}

		#endregion

		/// <summary>
		/// Returns the base Show result unchanged, so true and false mean what the base class
		/// defines.
		/// </summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Показать", Key = nameof( Show ) )]
		public bool Показать()
		{
			return Show();
		}

		/// <summary>
		/// Returns the base OpenFile result as a Stream. Nothing here checks that a file was chosen
		/// first.
		/// </summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Открыть файл", Key = nameof( OpenFile ) )]
		public System.IO.Stream ОткрытьФайл()
		{
			return OpenFile();
		}
	}
}
