using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

using static SelroLia.DOCs.Model.Macros.ObjectModel.Types.Language;

using System;
using System.IO;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    /// <summary>
    /// Представление диалога открытия файла.
    /// </summary>
    [TypeInfo(EN, "Open File Dialog")]
    public class OpenFileDialog : MarshalByRefObject, IDisposable
    {
        /// <summary>
        /// Every member delegates to this platform dialog supplied by the context; this class keeps
        /// no state of its own.
        /// </summary>
        private readonly IOpenFileDialog _openFileDialog;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="context">Адаптер контекста.</param>
        /// <param name="caption">Заголовок диалога.</param>
        public OpenFileDialog(MacroContext context, string caption = null)
        {
            // A null context throws here before anything is registered.
            _openFileDialog = context.CreateOpenFileDialog();
            // An empty caption is ignored so the dialog's default caption remains.
            if (!string.IsNullOrEmpty(caption))
            {
                _openFileDialog.Caption = caption;
            }
            // Registration with the context comes last, only after the dialog was created
            // successfully.
            context.Register(this);
        }

        /// <summary>
        /// Вносить ли расширение автоматически.
        /// </summary>
        [Info(EN, "Add Extension")]
        public bool AddExtension
        {
            get { return _openFileDialog.AddExtension; }
            set { _openFileDialog.AddExtension = value; }
        }

        /// <summary>
        /// Текст заголовка диалога.
        /// </summary>
        [Info(EN, "Caption")]
        public string Caption
        {
            get { return _openFileDialog.Caption; }
            set { _openFileDialog.Caption = value; }
        }

        /// <summary>
        /// Расширение по умолчанию.
        /// </summary>
        [Info(EN, "Default Extension")]
        public string DefaultExt
        {
            get { return _openFileDialog.DefaultExt; }
            set { _openFileDialog.DefaultExt = value; }
        }

        /// <summary>
        /// Имя выбранного файла.
        /// </summary>
        [Info(EN, "File Name")]
        public string FileName
        {
            get { return _openFileDialog.FileName; }
            set { _openFileDialog.FileName = value; }
        }

        /// <summary>
        /// Имена выбранных файлов.
        /// </summary>
        [Info(EN, "File Names")]
        public string[] FileNames
        {
            // Read only; filled by the underlying dialog after Show.
            get { return _openFileDialog.FileNames; }
        }

        /// <summary>
        /// Фильтры для отображаемых в диалоге файлов.
        /// </summary>
        [Info(EN, "Filter")]
        public string Filter
        {
            get { return _openFileDialog.Filter; }
            set { _openFileDialog.Filter = value; }
        }

        /// <summary>
        /// Фильтр, выбранный в диалоге файлов. Это число с отсчетом от 1.
        /// </summary>
        [Info(EN, "Filter Index")]
        public int FilterIndex
        {
            // Passed through unchanged; the summary states that the index counts from 1.
            get { return _openFileDialog.FilterIndex; }
            set { _openFileDialog.FilterIndex = value; }
        }

        /// <summary>
        /// Первоначальный каталог, в котором следует открыть диалог файлов.
        /// </summary>
        [Info(EN, "Initial Directory")]
        public string InitialDirectory
        {
            get { return _openFileDialog.InitialDirectory; }
            set { _openFileDialog.InitialDirectory = value; }
        }

        /// <summary>
        /// Можно ли выбрать в диалоге файлов несколько имен файлов.
        /// </summary>
        [Info(EN, "Multiple Select")]
        public bool MultipleSelect
        {
            get { return _openFileDialog.MultipleSelect; }
            set { _openFileDialog.MultipleSelect = value; }
        }

        /// <summary>
        /// Поддерживать ли многоточечные расширения.
        /// </summary>
        [Info(EN, "Support Multi Dotted Extensions")]
        public bool SupportMultiDottedExtensions
        {
            get { return _openFileDialog.SupportMultiDottedExtensions; }
            set { _openFileDialog.SupportMultiDottedExtensions = value; }
        }

        /// <summary>
        /// Показывает диалог.
        /// </summary>
        /// <returns>Пользователь выбрал файл.</returns>
        [Info(EN, "Show")]
        public bool Show()
        {
            // Returns the underlying dialog's result; FileName and FileNames are meaningful only
            // once it returns true.
            return _openFileDialog.Show();
        }
        
        /// <summary>
        /// Открыть файл для чтения.
        /// </summary>
        /// <returns>Поток выбранного файла.</returns>
        [Info(EN, "Open File")]
        public Stream OpenFile()
        {
            // The caller owns the returned stream and must close it.
            return _openFileDialog.OpenFile();
        }

        /// <inheritdoc />
        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// Disposal only suppresses finalization; the underlying dialog is neither released nor
        /// unregistered here.
        /// </summary>
        void IDisposable.Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
