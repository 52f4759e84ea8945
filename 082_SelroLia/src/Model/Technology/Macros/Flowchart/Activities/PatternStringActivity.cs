using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.Macros.Flowchart.Activities
{
    /// <summary>
    /// Представляет метод извлечения подстроки в строке по заданному шаблону в логическом представлении алгоритма макроса.
    /// </summary>
    public sealed class PatternStringActivity : CodeActivity<object>
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PatternStringActivity"/>.
        /// </summary>
        public PatternStringActivity()
        {
            DisplayName = Name;
            // Defaults to the first match, so a new activity finds something without the user
            // setting the number.
            MatchNumber = (InArgument<int>) 1;
        }

        #endregion

        #region Аргументы инструкции

        /// <summary>
        /// Получает или задаёт строку для поиска подстроки.
        /// </summary>
        [DefaultValue(default(string))]
        public InArgument<string> InputString { get; set; }

        /// <summary>
        /// Получает или задаёт шаблон поиска для подстроки.
        /// </summary>
        [DefaultValue(default(string))]
        public InArgument<string> Pattern { get; set; }

        /// <summary>
        /// Получает или задаёт номер совпадения.
        /// </summary>
        [DefaultValue(default(int))]
        public InArgument<int> MatchNumber { get; set; }

        #endregion

        #region Методы

        /// <summary>
        /// Задаёт возвращаемые данные, создаваемые в методе <see cref="Execute(CodeActivityContext)"/>.
        /// </summary>
        /// <param name="metadata">Объект, используемый для декларирования возвращаемых данных, изменения свойств и выполнения локальной проверки.</param>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            // Only the string and the pattern are verified; the match number is left out of this
            // check.
            metadata.VerifyArgument(InputString, "Исходная строка");
            metadata.VerifyArgument(Pattern, "Шаблон");
            base.CacheMetadata(metadata);
        }

        /// <summary>
        /// Далее выполняется при выполнении экземпляра активности.
        /// </summary>
        /// <returns>Подстрока, обнаруженная в строке по указанному шаблону, если  найдено; в противном случае — значение <see langword="null"/>.</returns>
        /// <param name="context">Контекст выполнения текущей активности.</param>
        protected override object Execute(CodeActivityContext context)
        {
            var inputString = InputString.Get(context);
            var pattern = Pattern.Get(context);
            // The match number is passed through as given, with no range check here; its handling
            // is left to FindStringByPattern.
            var matchNumber = MatchNumber.Get(context);
            // Per the documented contract, the result is null when no match is found, so
            // downstream steps must handle null.
            return ParameterMacroProvider<Reference>.FindStringByPattern(inputString, pattern, matchNumber);
        }
        #endregion

        /// <summary>
        /// Название активности.
        /// </summary>
        public static readonly string Name = "Найти по шаблону в строке";
    }
}
