using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.References.MessageTemplates;

namespace SelroLia.DOCs.Model.References.MessageTemplates.Extensions
{
    /// <summary>
    /// Evaluates the formulas embedded in message template text.
    /// </summary>
    public interface IFormulaReplacer
    {
        /// <summary>
        /// Вычислить формулы в шаблоне сообщения
        /// </summary>
        /// <param name="context">Контекст макроса, код которого будет исполняться</param>
        /// <param name="formatType">Тип оформления текста</param>
        /// <param name="formulaMacroCreator">Обратный вызов для создания контекста макроса-формула, которые могут быть прописаны в тексте</param>
        string Replace(string text, MacroContext context, FormatType formatType, IFormulaMacroCreator formulaMacroCreator = null);

        /// <summary>
        /// Вычислить формулы в шаблоне сообщения
        /// </summary>
        /// <param name="context">Контекст макроса, код которого будет исполняться</param>
        /// <param name="formatType">Тип оформления текста</param>
        /// <param name="formulaMacroCreator">Обратный вызов для создания контекста макроса-формула, которые могут быть прописаны в тексте</param>
        /// <returns>Текст, в котором заменены формулы и перечисленны ошибки при вычислении формул <paramref name="formulasEvaluationExceptions"/></returns>
        (string text, IReadOnlyCollection<Exception> formulasEvaluationExceptions) ReplaceWithExceptionsFixation(string text, MacroContext context, FormatType formatType, IFormulaMacroCreator formulaMacroCreator = null);
    }
}
