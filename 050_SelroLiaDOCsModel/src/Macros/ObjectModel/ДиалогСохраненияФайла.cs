/*
 * Exposes a save-file dialog to macros under Russian member names. The class derives from
 * SaveFileDialog, and each property or method here only reads, writes or calls the inherited
 * member of matching meaning, keeping no state of its own. The TypeInfo and Info attributes pair
 * each Russian name with a language tag and an English key, so the same member is described in
 * both languages. Whatever a macro sets here lands directly on the base dialog, which alone
 * decides how the values are used.
 */
using System.IO;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    [TypeInfo(Language.RU, "Диалог сохранения файла", Key = "SaveFileDialog")]
    public class ДиалогСохраненияФайла : SaveFileDialog
    {
        /// <summary>
        /// Passes the macro context and the optional caption straight to the base constructor, so a
        /// null caption is forwarded as is.
        /// </summary>
        public ДиалогСохраненияФайла(MacroContext context, string caption = null)
            : base(context, caption)
        {
        }

        [Info(Language.RU, "Заголовок", Key = "Caption")]
        public string Заголовок
        {
            get { return Caption; }
            set { Caption = value; }
        }

        [Info(Language.RU, "Начальная папка", Key = "InitialDirectory")]
        public string НачальнаяПапка
        {
            get { return InitialDirectory; }
            set { InitialDirectory = value; }
        }

        /// <summary>
        /// The index is passed through unchanged, with no range check here against the entries in
        /// Фильтр.
        /// </summary>
        [Info(Language.RU, "Индекс фильтра", Key = "FilterIndex")]
        public int ИндексФильтра
        {
            get { return FilterIndex; }
            set { FilterIndex = value; }
        }

        [Info(Language.RU, "Фильтр", Key = "Filter")]
        public string Фильтр
        {
            get { return Filter; }
            set { Filter = value; }
        }

        /// <summary>
        /// Read-only, unlike ИмяФайла, so macros can read the chosen names but not assign them.
        /// </summary>
        [Info(Language.RU, "Имена файлов", Key = "FileNames")]
        public string[] ИменаФайлов => FileNames;

        [Info(Language.RU, "Имя файла", Key = "FileName")]
        public string ИмяФайла
        {
            get { return FileName; }
            set { FileName = value; }
        }

        [Info(Language.RU, "Проверка наименований", Key = "ValidateNames")]
        public bool ПроверкаНаименований
        {
            get { return ValidateNames; }
            set { ValidateNames = value; }
        }

        [Info(Language.RU, "Добавить расширение", Key = "AddExtension")]
        public bool ДобавитьРасширение
        {
            get { return AddExtension; }
            set { AddExtension = value; }
        }

        [Info(Language.RU, "Расширение по умолчанию", "DefaultExt")]
        public string РасширениеПоУмолчанию
        {
            get { return DefaultExt; }
            set { DefaultExt = value; }
        }

        [Info(Language.RU, "Запрос разрешения на создание файла", Key = "CreatePrompt")]
        public bool ЗапросРазрешенияНаСозданиеФайла
        {
            get { return CreatePrompt; }
            set { CreatePrompt = value; }
        }
        
        [Info(Language.RU, "Запрос разрешения на перезапись файла", Key = "OverwritePrompt")]
        public bool ЗапросРазрешенияНаПерезаписьФайла
        {
            get { return OverwritePrompt; }
            set { OverwritePrompt = value; }
        }

        /// <summary>
        /// Returns the base Show result unchanged, and nothing else here changes around the call.
        /// </summary>
        [Info(Language.RU, "Показать", Key = "Show")]
        public bool Показать()
        {
            return Show();
        }

        /// <summary>
        /// Returns the stream from the base OpenFile without wrapping it, so its mode and lifetime
        /// are whatever the base sets.
        /// </summary>
        [Info(Language.RU, "Открыть файл", Key = "OpenFile")]
        public Stream ОткрытьФайл()
        {
            return OpenFile();
        }
    }
}
