/*
 * Turns a CAD text object into values that macro expressions can read: the expanded text, a line
 * picked by its 1-based number, and a table cell picked by 1-based row and column. The line and
 * table wrappers are built from the object's Text and Table the first time they are asked for,
 * then kept. To expand the text, the code first collects one replacement pair for each %%
 * special-symbol code and each {name} variable reference, and then applies all the pairs to a copy
 * of the original string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Model.Technology.Macros.Expressions.CadAccessors;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс - обертка над текстом
    /// </summary>
    public class CADTextParameterAccessor : TypifiedCADObjectParameterAccessor<CADText>
    {
        /// <summary>
        /// Each wrapper is built on first access and then reused, so later changes to the object's
        /// Text or Table do not show through these wrappers.
        /// </summary>
        private TextTableParameterAccessor _textTable;
        private TextLineParameterAccessor _textLine;

        internal CADTextParameterAccessor(CADText textCAD) : base(textCAD)
        {
        }

        internal static void RegisterCreator()
        {
            // RegisterCreator reports a refused registration by returning false, and that case is
            // raised here as InvalidProgramException.
            if (!RegisterCreator(CADObjectTypes.Text, obj => new CADTextParameterAccessor((CADText)obj)))
                throw new InvalidProgramException("Error during register");

            if (!RegisterCreator(CADObjectTypes.Text, obj => new CADTextParameterAccessor((CADText)obj)))
                throw new InvalidProgramException("Error during register");
        }

        /// <summary>
        /// Конструкция вида Текст.Строка[{Индекс}], возвращает соответствующую строку текста заданного объекта
        /// </summary>
        [DynamicProperty(DisplayName = "Строка", Order = 2)]
        public TextLineParameterAccessor Строка
        {
            get
            {
                return _textLine ?? (_textLine = new TextLineParameterAccessor(CADObj.Text));
            }
        }

        /// <summary>
        /// Конструкция вида Текст.Таблица[{Строка}][{Колонка}], возвращает соответствующую ячейку в таблице заданного объекта
        /// </summary>
        [DynamicProperty(DisplayName = "Таблица", Order = 1)]
        public TextTableParameterAccessor Таблица
        {
            get
            {
                return _textTable ?? (_textTable = new TextTableParameterAccessor(CADObj.Table));
            }
        }

        [DynamicProperty(DisplayName = "Текст", Order = 0)]
        public DynamicType Текст
        {
            get
            {
                // When there is no CAD object, the result is an empty string and no processing
                // runs.
                return CADObj == null ? (DynamicType)String.Empty : ProcessCADObjectText(CADObj.Text);
            }
        }

        private String ProcessCADObjectText(string originalText)
        {
            // Null, empty or whitespace-only text returns an empty string before any regex runs.
            if (String.IsNullOrWhiteSpace(originalText))
            {
                return String.Empty;
            }

            // Pairs are only collected here, each holding the exact matched token and its
            // substitute; all of them are applied together at the end.
            List<KeyValuePair<string, string>> replaceList = new List<KeyValuePair<string, string>>();

            // A code is %% followed by exactly one letter or exactly three digits. In "%%c20" the
            // symbol is "c". In "%%1234" the symbol is "123", and the trailing 4 stays as plain
            // text.
            MatchCollection simpleSymbols = Regex.Matches(originalText, @"%%(?<symbol>([a-zA-Z]{1}|[0-9]{3}))", RegexOptions.ExplicitCapture);
            foreach (Match match in simpleSymbols)
            {
                string symbol = match.Groups["symbol"].Value;

                // Letters are compared without regard to case, so "%%C" and "%%c" give the same
                // result. The letters c, d and p map to fixed converter numbers, and u and o are
                // removed.
                if (String.Compare("c", symbol, true) == 0)
                {
                    replaceList.Add(new KeyValuePair<string, string>(match.Value, TFLEXCADSpecialSymbolsConverter.GetSpecialSymbolFromSELROLIASymbolTypeBNumber(0x42).ToString()));
                }
                else if (String.Compare("d", symbol, true) == 0)
                {
                    replaceList.Add(new KeyValuePair<string, string>(match.Value, TFLEXCADSpecialSymbolsConverter.GetSpecialSymbolFromSELROLIASymbolTypeBNumber(0x77).ToString()));
                }
                else if (String.Compare("p", symbol, true) == 0)
                {
                    replaceList.Add(new KeyValuePair<string, string>(match.Value, TFLEXCADSpecialSymbolsConverter.GetSpecialSymbolFromSELROLIASymbolTypeBNumber(0x74).ToString()));
                }
                else if (String.Compare("u", symbol, true) == 0) // подчеркивание
                {
                    replaceList.Add(new KeyValuePair<string, string>(match.Value, String.Empty));
                }
                else if (String.Compare("o", symbol, true) == 0) // линия
                {
                    replaceList.Add(new KeyValuePair<string, string>(match.Value, String.Empty));
                }
                else
                {
                    int symbolCode;
                    // A three-digit code goes to the converter as its numeric value, so "%%123"
                    // passes 123. A letter other than c, d, p, u or o fails to parse and throws
                    // ArgumentException.
                    if (Int32.TryParse(symbol, out symbolCode))
                    {
                        replaceList.Add(new KeyValuePair<string, string>(match.Value, TFLEXCADSpecialSymbolsConverter.GetSpecialSymbolFromSELROLIASymbolTypeBNumber(symbolCode).ToString()));
                    }
                    else
                    {
                        throw new ArgumentException("Unkown symbol '" + symbol + "'");
                    }
                }
            }

            // A variable reference is word characters inside braces, such as "{L1}". The name is
            // matched against the receiver's variables with a case-sensitive comparison.
            MatchCollection variables = Regex.Matches(originalText, @"\{(?<variableName>\w+)\}", RegexOptions.ExplicitCapture);
            foreach (Match match in variables)
            {
                if (CADValuesReceiver != null)
                {
                    CADVar var = CADValuesReceiver.CADVariables.FirstOrDefault(item => string.Compare(item.Name, match.Groups["variableName"].Value) == 0);
                    if (var != null)
                    {
                        // A text variable contributes its TextValue; any other variable
                        // contributes RealValue formatted with the current culture.
                        replaceList.Add(new KeyValuePair<string, string>(match.Value, var.IsText ? var.TextValue : var.RealValue.ToString()));

                        continue;
                    }
                }

                // An unknown variable is replaced with an empty string, and so is every variable
                // when there is no receiver.
                replaceList.Add(new KeyValuePair<string, string>(match.Value, String.Empty));
            }

            StringBuilder replaceSource = new StringBuilder(originalText);
            // StringBuilder.Replace changes every occurrence of a token. A token that appears
            // twice is therefore fully handled by its first pair, and the repeated pair finds
            // nothing left to replace.
            replaceList.ForEach(pair => replaceSource.Replace(pair.Key, pair.Value));

            return replaceSource.ToString();
        }
    }
}
