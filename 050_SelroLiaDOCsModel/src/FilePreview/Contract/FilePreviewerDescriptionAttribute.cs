using System;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.FilePreview.Contract
{
    /// <summary>
    /// Позволяет задать описание обработчика.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class FilePreviewerDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Имя обрабатываемого формата
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Текст ошибки, выводимой, если невозможно отобразить файл
        /// </summary>
        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// Обрабатываемые расширения файлов
        /// </summary>
        public string Extensions { get; set; }

        /// <summary>
        /// Система команд CPU для которой предназначен обработчик
        /// </summary>
        public CPUDigitCapacity Platform { get; set; }

        /// <summary>
        /// Признак того, что обработчик поддерживает выполнение в текущем процессе
        /// </summary>
        public bool SupportExecutionInCurrentProcess { get; set; }

        /// <summary>
		/// Инициализация нового экземпляра 
		/// </summary>
		/// <param name="name">Имя обрабатываемого формата</param>
		/// <param name="errorMessage">Текст ошибки, выводимой, если невозможно отобразить файл</param>
        public FilePreviewerDescriptionAttribute(string name, string errorMessage = "Ошибка загрузки")
        {
            // The default parameter value only marks that no message was passed and is swapped for
            // the localized resource text, so callers who pass the same literal text also get the
            // resource.
            if (errorMessage == "Ошибка загрузки")
			{
				errorMessage = SelroLia.DOCs.Resources.Strings.Messages.LoadingError;
			}

			// An empty name is rejected as well as null, yet both raise ArgumentNullException.
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}

			// A null message is checked only after the default text has been replaced, so the
			// resource text is never rejected here.
			if (errorMessage == null)
			{
				throw new ArgumentNullException("errorMessage");
			}

			Name = name;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Признак того, что данный обработчик обрабатывает все файлы по умолчанию. Используется в случае, когда несколько Preview Plugin'ов поддерживают одно расширение, но в одном из них этот чекбокс установлен. В КАЧЕСТВЕ ОБРАБОТЧИКА БУДЕТ ВЫБРАН ПЛАГИН С УСТАНОВЛЕННЫМ ФЛАГОМ!
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Ключ плагина предварительного просмотра. Используется для ситуации в компвижке, когда несколько обработчиков работают с одной платформой (с одной системой команд CPU), но должны использоваться в разных случаях (например, 2D и 3D платформа). Необходимо, чтобы в этом случае несколько обработчиков имели различающиеся строковые ключи в данном аттрибуте, тогда в GetControls() будет работать фильтрация и возвратит только актуальные сборки.
		/// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Признак, что плагин не является плагином предварительного просмотра документов и не должен отображаться в списке плагинов предварительного просмотра
        /// </summary>
        public bool IgnoreInListPreviewModule { get; set; }
    }
}
