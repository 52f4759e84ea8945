using System;

namespace SelroLia.DOCs.Model.Utils
{
    ///<summary>
    /// Сущность, отображающая возможное решение
    ///</summary>
    public sealed class CallbackSolution
    {
        /// <summary>
        /// Текст, отображаемый на кнопке, которой соответствует данное решение
        /// </summary>
        public string Text { get; }

        /// <summary>
        /// Расширение. Произвольные данные, привязанные к этому решению
        /// </summary>
        public object Tag { get; }

        /// <summary>
        /// Свойство, которое определяет, приняло решения или отказалось
        /// </summary>
        public bool IsAccepted { get; set; } = true;

        /// <summary>
        /// Конструктор, который создает пустое решение
        /// </summary>
        /// <param name="text">Текст решения, который отображается на кнопке</param>
        /// <exception cref="ArgumentNullException">Данных нет</exception>
        public CallbackSolution(string text)
        {
            // Whitespace-only text is rejected too, although the exception type is
            // ArgumentNullException.
            if (string.IsNullOrWhiteSpace(text))
                throw new ArgumentNullException(nameof(text));
            Text = text;
        }
        
        /// <summary>
        /// Конструктор, который создает решение и добавляет к нему данные
        /// </summary>
        /// <param name="text">Текст решения, который отображается на кнопке</param>
        /// <param name="tag">Произвольные данные, привязанные к этому решению</param>
        public CallbackSolution(string text, object tag) : this(text) => Tag = tag;

        /// <summary>
        /// Returns the button text so the solution displays directly in lists and prompts.
        /// </summary>
        public override string ToString() => Text;
    }
}
