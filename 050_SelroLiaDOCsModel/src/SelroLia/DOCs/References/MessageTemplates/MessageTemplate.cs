/*
 * Represents a message template reference object with name, header, body and text-format fields,
 * plus static helpers that expand formula fragments written in braces. Header and body formatting
 * go to a formula replacer that is found by reflection in an additional assembly and cached in a
 * static field on first use. When no replacer exists, plain formatting returns the text unchanged,
 * while the "WithExceptionsFixation" variants report a FormulaReplacerNotFoundException. Formulas
 * are evaluated through a disposable FormulaMacro, with any exception either returned to the
 * caller or dropped.
 */
namespace SelroLia.DOCs.References.MessageTemplates
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Plugins;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Macros;
    using SelroLia.DOCs.Model.Parameters;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.MessageTemplates;
    using SelroLia.DOCs.Model.References.MessageTemplates.Extensions;
    using SelroLia.DOCs.Model.Structure;

    public class MessageTemplate : SpecialReferenceObject<MessageTemplateReference>
    {
        /// <summary>
        /// Fixed GUID keys that the parameter properties at the end of the class pass to the
        /// indexer.
        /// </summary>
        public class FieldKeys
        {
            public static readonly System.Guid Name       = new System.Guid("739cde43-5606-4454-a606-016324d880c3");
            public static readonly System.Guid Header     = new System.Guid("ea23647b-954b-41b8-a6c1-d6d08d110a32");
            public static readonly System.Guid Body       = new System.Guid("2b4315dd-d7b1-493f-834a-7aabc9952813");
            public static readonly System.Guid TextFormat = new System.Guid("ff0d8714-cf1f-46b0-a378-ea475797e0cd");
        }

        /// <summary>
        /// Matches a brace pair with no braces inside it and captures the text between them as
        /// "code"; for "Hi {a} and {b}" it yields two matches, with codes "a" and "b".
        /// </summary>
        private static readonly Regex _parser = new Regex("{(?<code>[^{}]+)}", RegexOptions.Multiline | RegexOptions.Compiled);
        /// <summary>
        /// The Tuple wrapper tells "not looked up yet" (field is null) apart from "looked up, none
        /// found" (Item1 is null), so a failed lookup is not repeated.
        /// </summary>
        private static Tuple<IFormulaReplacer> _formulaReplacer;

        /// <summary>
        /// The format type is stored as an Int32 in the TextFormat parameter and cast in both
        /// directions.
        /// </summary>
        public FormatType FormatType
        {
            get => (FormatType)this.TextFormat.Value;
            set => this.TextFormat.Value = (Int32)value;
        }

        /// <summary>Форматировать тему сообщения</summary>
        /// <param name="context">Контекст выполнения внутренних макросов формул</param>
        /// <remarks>Контекст выполнения внутренних формул из макросов формул может быть как пустым, так и содержать некоторые данные необходимые для формул</remarks>
        /// <returns>Отформатированная тема сообщения</returns>
        public string FormatHeader(MacroContext context) => FormatText(this.Header, context);

        /// <summary>
        /// Headers are always formatted as FormatType.Text, whereas the body uses the template's
        /// own FormatType.
        /// </summary>
        public string FormatHeader(MacroContext context, IFormulaMacroCreator formulaCreator) => FormatText(this.Header, context, formulaCreator);

        /// <summary>
        /// Returns the header together with the exceptions collected during formatting, or with a
        /// FormulaReplacerNotFoundException when no replacer is loaded.
        /// </summary>
        public (String formattedHeader, IReadOnlyCollection<Exception> exceptions) FormatHeaderWithExceptionsFixation(MacroContext context) =>
            FormatTextWithExceptionsFixation(this.Header, context);

        /// <summary>Форматировать тело сообщения</summary>
        /// <param name="context">Контекст выполнения внутренних макросов формул</param>
        /// <returns>Отформатированное тело сообщения</returns>
        public string FormatBody(MacroContext context) => FormatText(Body, context, this.FormatType);

        public string FormatBody(MacroContext context, IFormulaMacroCreator formulaCreator) => FormatText(Body, context, this.FormatType, formulaCreator);

        public (String formattedBody, IReadOnlyCollection<Exception> exceptions) FormatBodyWithExceptionsFixation(MacroContext context) =>
            FormatTextWithExceptionsFixation(this.Body, context, this.FormatType);

        /// <summary>Рассчитать формулу</summary>
        /// <param name="formula">Формула</param>
        /// <param name="context">Контекст выполнения формулы</param>
        /// <returns>Результат формулы</returns>
        public static Object Calculate(String formula, MacroContext context) => CalculateWithExceptionFixation(formula, context).Item1;

        /// <summary>
        /// On failure the value is null and the exception is returned; the using block disposes the
        /// macro on both paths.
        /// </summary>
        public static (Object calculatedValue, Exception exception) CalculateWithExceptionFixation(String formula, MacroContext context)
        {
            using (FormulaMacro macro = new FormulaMacro(formula))
            {
                try
                {
                    return (macro.Calculate(context), null);
                }
                catch (Exception ex)
                {
                    return (null, ex);
                }
            }
        }

        public static Object GetValue(String formula, MacroContext context)
        {
            // A whole-string formula such as "{x+1}" is trimmed to "x+1" and returns its single
            // result directly rather than inside an array; Trim removes every leading and trailing
            // brace.
            if (formula.StartsWith("{") && formula.EndsWith("}") && _parser.Matches(formula).Count <= 1)
                return Calculate(formula.Trim('{', '}'), context);

            var matches = _parser.Matches(formula);

            // Text with no braced fragment, for example "abc", yields null.
            if (matches.IsNullOrEmpty())
                return null;

            // Otherwise the result is an object array of non-null results: "{a} and {b}" yields
            // both values, and a formula that throws is dropped because Calculate turns the
            // exception into null.
            return matches
                .OfType<Match>()
                .Where(m => m.Success)
                .Select(
                    m => m.Groups["code"].Success
                        ? Calculate(m.Groups["code"].Value, context)
                        : (Object)null
                    )
                .Where(res => res != null)
                .ToArray();
        }

        public static String FormatText(String text, MacroContext context, IFormulaMacroCreator formulaCreator = null) =>
            FormatText(text, context, FormatType.Text, formulaCreator);

        /// <summary>
        /// Falls back to the original text when there is no replacer or when Replace returns null.
        /// </summary>
        public static String FormatText(String text, MacroContext context, FormatType formatType, IFormulaMacroCreator formulaCreator = null) =>
            GetFormulaReplacer()?.Replace(text, context, formatType, formulaCreator) ?? text;

        public static (String formattedText, IReadOnlyCollection<Exception> exceptions) FormatTextWithExceptionsFixation(
            String text,
            MacroContext context,
            IFormulaMacroCreator formulaCreator = null)
            => FormatTextWithExceptionsFixation(text, context, FormatType.Text, formulaCreator);

        public static (String formattedText, IReadOnlyCollection<Exception> exceptions) FormatTextWithExceptionsFixation(
            String text,
            MacroContext context,
            FormatType formatType,
            IFormulaMacroCreator formulaCreator = null)
        {
            var replacer = GetFormulaReplacer();
            // The missing replacer is reported inside the exception collection instead of being
            // thrown.
            if (replacer == null)
                return (text, new[] { new FormulaReplacerNotFoundException() });

            return replacer.ReplaceWithExceptionsFixation(text, context, formatType, formulaCreator);
        }

        private static IFormulaReplacer GetFormulaReplacer()
        {
            if (_formulaReplacer == null)
            {
                // Looks for a type implementing IFormulaReplacer in the UtilsExtensions additional
                // assembly.
                var type = new AssemblyLoader(AdditionalAssemblies.UtilsExtensions).GetInterfaceInAssembly<IFormulaReplacer>(false);

                // Creates the instance with the parameterless constructor; "as" yields null if the
                // result does not implement the interface.
                _formulaReplacer = new Tuple<IFormulaReplacer>((type == null) ? null : Activator.CreateInstance(type) as IFormulaReplacer);
            }

            return _formulaReplacer.Item1;
        }

        internal MessageTemplate(MessageTemplateReference reference)
            : base(reference)
        { }

        /// <summary>
        /// Hides the base Class property so callers get the typed MessageTemplateType.
        /// </summary>
        public new MessageTemplateType Class => (MessageTemplateType)base.Class;

        /// <summary>
        /// Each parameter is read through the indexer with its FieldKeys GUID, and the cast throws
        /// if the stored parameter has a different type.
        /// </summary>
        public StringParameter Name       => (StringParameter)this[FieldKeys.Name];
        public StringParameter Header     => (StringParameter)this[FieldKeys.Header];
        public StringParameter Body       => (StringParameter)this[FieldKeys.Body];
        public Int32Parameter  TextFormat => (Int32Parameter)this[FieldKeys.TextFormat];
    }
}
