using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод для получения подстроки из заданной строки.
    /// </summary>
    public sealed class SubStringActivity : CodeActivity<object>
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SubStringActivity"/>.
        /// </summary>
        public SubStringActivity()
        {
            DisplayName = Name;
        }

        #endregion

        #region Аргументы инструкции

        /// <summary>
        /// Получает или задаёт строку для поиска подстроки.
        /// </summary>
        [DefaultValue(default(string))]
        public InArgument<string> InputString { get; set; }

        /// <summary>
        /// Получает или задаёт начальный индекс поиска.
        /// </summary>
        [DefaultValue(default(int))]
        public InArgument<int> StartIndex { get; set; }

        /// <summary>
        /// Получает или задаёт количество символов в подстроке.
        /// </summary>
        [DefaultValue(default(int))]
        public InArgument<int> Length { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Задаёт возвращаемые данные, создаваемые в методе <see cref="Execute"/>.
        /// </summary>
        /// <param name="metadata">Объект, используемый для декларирования возвращаемых данных, изменения свойств и выполнения локальной проверки.</param>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            metadata.VerifyArgument(InputString, "Исходная строка");
            metadata.VerifyArgument(StartIndex, "Начальный индекс");
            // Start index and length are verified like the input string; the caption comes from
            // the shared Texts resource.
            metadata.VerifyArgument(Length, Texts.Lenght);
            base.CacheMetadata(metadata);
        }

        /// <summary>
        /// Далее выполняется при выполнении экземпляра активности.
        /// </summary>
        /// <returns>
        /// Подстрока, полученная из строки по указанным начальному индексу и длине.
        /// </returns>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        protected override object Execute(CodeActivityContext context)
        {
            var inputString = InputString.Get(context);
            var startIndex = StartIndex.Get(context);
            // Both values default to 0 when not set, so an unset activity asks for an empty
            // substring starting at 0.
            var length = Length.Get(context);
            // Index and length are passed through unchanged, with no bounds check in this
            // activity.
            return ParameterMacroProvider<Reference>.FindStringBySubstring(inputString, startIndex, length);
        }
        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Найти подстроку в строке";
    }
}
