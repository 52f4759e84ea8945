using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Диалог выбора каталога.
	/// </summary>
	[TypeInfo(Language.EN, "Open Folder Dialog")]
	public class OpenFolderDialog : MarshalByRefObject, IDisposable
	{
		/// <summary>
		/// Every property and Show call forwards to this object, which the context creates; this
		/// class adds no state of its own.
		/// </summary>
		private readonly IOpenFolderDialog _openFolderDialog;

		/// <summary>
		/// Создает новый объект <see cref="OpenFolderDialog" />.
		/// </summary>
		/// <param name="context">Контекст выполнения макроса.</param>
		/// <param name="caption">Заголовок диалога.</param>
		public OpenFolderDialog( MacroContext context, string caption = null )
		{
			_openFolderDialog = context.CreateOpenFolderDialog();

			// A null or empty caption leaves the dialog's own default title in place instead of
			// blanking it.
			if ( !string.IsNullOrEmpty( caption ) )
				_openFolderDialog.Caption = caption;

			// Registration with the context comes after the dialog is created and captioned.
			context.Register( this );
		}

		/// <summary>
		/// Текст заголовка окна диалога.
		/// </summary>
		[Info(Language.EN, "Caption")]
		public string Caption
		{
			get => _openFolderDialog.Caption;
			set => _openFolderDialog.Caption = value;
		}

		/// <summary>
		/// Путь к выбранному в диалоге каталогу.
		/// </summary>
		[Info(Language.EN, "Directory Name")]
		public string DirectoryName
		{
			get => _openFolderDialog.DirectoryName;
			set => _openFolderDialog.DirectoryName = value;
		}

		/// <summary>
		/// Начальный путь, отображаемый в диалоге.
		/// </summary>
		[Info(Language.EN, "Initial Directory")]
		public string InitialDirectory
		{
			get => _openFolderDialog.InitialDirectory;
			set => _openFolderDialog.InitialDirectory = value;
		}

		/// <summary>
		/// Выводит диалог.
		/// </summary>
		/// <returns>
		/// Истина, если нажата кнопка "ОК", иначе ложь.
		/// </returns>
		[Info(Language.EN, "Show")]
		public bool Show()
		{
			return _openFolderDialog.Show();
		}

		/// <inheritdoc />
		public override object InitializeLifetimeService()
		{
			// Returning null gives this remoting object an unlimited lease, so a macro can keep
			// using the proxy for any length of time.
			return null;
		}

		/// <summary>
		/// Disposal is reachable only through the IDisposable interface, not as a public method on
		/// the class.
		/// </summary>
		void IDisposable.Dispose()
		{
			_openFolderDialog?.Dispose();

			GC.SuppressFinalize( this );
		}
	}
}
