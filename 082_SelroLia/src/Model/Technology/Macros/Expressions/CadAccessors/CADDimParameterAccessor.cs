using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Resources;


namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    /// <summary>
    /// Класс аксессора к размеру чертежа.
    /// </summary>
    public class CADDimParameterAccessor : TypifiedCADObjectParameterAccessor<CADDim>
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="CADDimParameterAccessor"/>.
        /// </summary>
        /// <param name="dimCAD">Объект чертежа.</param>
        internal CADDimParameterAccessor(CADDim dimCAD)
            : base(dimCAD)
        {
        }

        /// <summary>
        /// Регистрация делегата создания аксессора к чертежу.
        /// </summary>
        internal static void RegisterCreator()
        {
            if (!RegisterCreator(CADObjectTypes.Dimension, (obj) => new CADDimParameterAccessor((CADDim)obj)))
            {
                throw new InvalidProgramException("Error during register");
            }
        }

        /// <summary>
        /// Значение размера, в комплексном отображения номинала, допуска и отклонения.
        /// Является обобщением параметров Номинал, Допуск, ВерхОткл и НижОткл.
        /// см. <see cref="MakeNominalToleranceParam(double, string, double, double)"/>.
        /// </summary>
        [DynamicProperty(Order = 1, DisplayName = "Номинал+Допуск")]
        public DynamicType НоминалДопуск => (DynamicType)(CADObj == null ? "" : MakeNominalToleranceParam(CADObj.Nominal, CADObj.Tolerance, CADObj.DevHigh, CADObj.DevLow));

        /// <summary>
        /// Значение параметра Номинал.
        /// </summary>
        [DynamicProperty(Order = 0)]
        public DynamicType Номинал => (DynamicType)(CADObj == null ? 0 : CADObj.Nominal);

        /// <summary>
        /// Значение параметра Допуск.
        /// </summary>
        [DynamicProperty(Order = 2)]
        public DynamicType Допуск => (DynamicType)(CADObj == null ? String.Empty : CADObj.Tolerance);

        /// <summary>
        /// Текст размера с прекобразованными подстановками с чертеже переменных и специальных символов.
        /// </summary>
        [DynamicProperty(Order = 3)]
        public DynamicType Текст => (DynamicType)(CADObj == null ? string.Empty: ProcessCADObjectText(CADObj.TextValue));

        /// <summary>
        /// Метод обрабатывающий текст базовый текст, переданный в параметре <paramref name="originalText"/>, преобразует к тексту с подстановленными
        /// специальными символами. Определяет есть ли в переданном тексте: <br></br> <br></br>
        /// 1. Управляющие последовательности: c, d, p, u, o. <br></br>
        /// 2. Специальные символы, например, %%125. <br></br>
        /// 3. Переменные, например, {переменная}.
        /// </summary>
        /// <param name="originalText">Исходная строка параметрров.</param>
        /// <returns>Полученная строка с преобразованными элементами.</returns>
        private string ProcessCADObjectText(string originalText)
        {
            if (!string.IsNullOrWhiteSpace(originalText))
            {
                List<KeyValuePair<string, string>> replacement = new List<KeyValuePair<string, string>>();
                // Matches %% followed by one letter or exactly three digits. For example, "%%c20"
                // yields the symbol "c" and "%%125" yields "125". Letters are compared
                // case-insensitively.
                foreach (Match match in Regex.Matches(originalText, @"%%(?<symbol>([a-zA-Z]{1}|[0-9]{3}))", RegexOptions.ExplicitCapture))
                {
                    string symbol = match.Groups["symbol"].Value;
                    if (string.Compare("c", symbol, true) == 0) // диаметр
                    {
                        replacement.Add(new KeyValuePair<string, string>(match.Value, TFLEXCADSpecialSymbolsConverter.GetSpecialSymbolFromSELROLIASymbolTypeBNumber(66, false).ToString()));
                    }
                    else if (string.Compare("d", symbol, true) == 0) // градус
                    {
                        replacement.Add(new KeyValuePair<string, string>(match.Value, TFLEXCADSpecialSymbolsConverter.GetSpecialSymbolFromSELROLIASymbolTypeBNumber(119, false).ToString()));
                    }
                    else if (string.Compare("p", symbol, true) == 0) // Плюс/минус
                    {
                        replacement.Add(new KeyValuePair<string, string>(match.Value, TFLEXCADSpecialSymbolsConverter.GetSpecialSymbolFromSELROLIASymbolTypeBNumber(116, false).ToString()));
                    }
                    else if (string.Compare("u", symbol, true) == 0) // нижнее подчеркивание
                    {
                        // Underline and overline codes are removed; no formatting is carried over.
                        replacement.Add(new KeyValuePair<string, string>(match.Value, string.Empty));
                    }
                    else if (string.Compare("o", symbol, true) == 0) // верхняя черта
                    {
                        replacement.Add(new KeyValuePair<string, string>(match.Value, string.Empty));
                    }
                    else // специальный символ
                    {
                        int number;
                        // Letters other than c, d, p, u and o fail to parse as numbers and throw,
                        // so an unknown code makes the whole text unreadable.
                        if (!int.TryParse(symbol, out number))
                        {
                            throw new ArgumentException(string.Format("Unkown symbol '{0}'", symbol));
                        }

                        replacement.Add(new KeyValuePair<string, string>(match.Value, TFLEXCADSpecialSymbolsConverter.GetSpecialSymbolFromSELROLIASymbolTypeBNumber(number, false).ToString()));
                    }
                }

                foreach (Match match in Regex.Matches(originalText, @"\{(?<variableName>\w+)\}", RegexOptions.ExplicitCapture))
                {
                    // Without a receiver, every {name} is replaced with an empty string.
                    if (CADValuesReceiver != null)
                    {
                        CADVar variable = CADValuesReceiver.CADVariables.FirstOrDefault(item => string.Compare(item.Name, match.Groups["variableName"].Value, false) == 0);
                        if (variable != null)
                        {
                            // Variable names are compared case-sensitively. Real values use the
                            // current culture's number format.
                            replacement.Add(new KeyValuePair<string, string>(match.Value, variable.IsText ? variable.TextValue : variable.RealValue.ToString()));
                            continue;
                        }
                    }

                    // T-FLEX CAD 17 при попытке получить текст размера, содержащий неизвестную пользовательскую переменную "{v?}", подставляет пустую строку.
                    replacement.Add(new KeyValuePair<string, string>(match.Value, string.Empty));
                }

                // Replacements are applied to the whole text in list order, special symbols before
                // variables. A substituted value that contains a later key gets replaced again.
                StringBuilder sb = new StringBuilder(originalText);
                replacement.ForEach(pair =>
                {
                    sb.Replace(pair.Key, pair.Value.ToString());
                });

                return sb.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Верхнее отклонение.
        /// </summary>
        public DynamicType ВерхОткл => (DynamicType)(CADObj == null ? 0 : CADObj.DevHigh);

        /// <summary>
        /// Нижнее отклонение.
        /// </summary>
        public DynamicType НижОткл => (DynamicType)(CADObj == null ? 0 : CADObj.DevLow);

        /// <summary>
        /// Создает значения размера, в комплексном отображения номинала, допуска и отклонения. 
        /// Является обобщением параметров Номинал, Допуск, ВерхОткл и НижОткл.
        /// </summary>
        /// <param name="nominal">Номинальное значение размера.</param>
        /// <param name="tolerance">Допуск размера.</param>
        /// <param name="devUp">Верхнее отклонение размера.</param>
        /// <param name="devDn">Нижнее отклонение размера.</param>
        /// <returns>Составное значение номинала, допуска и отклонений.</returns>
        public static string MakeNominalToleranceParam(double nominal, string tolerance, double devUp, double devDn)
        {
            // Uses the current culture, so the decimal separator depends on the machine.
            string value = nominal.ToString();

            if (!string.IsNullOrEmpty(tolerance))
            {
                value = value + " " + tolerance;
            }

            // Symmetric deviations print as ±. For example, 10, "h7", 0.1, -0.1 gives "10
            // h7(±0.1)". Otherwise upper and lower are shown in a <<upper^lower>> block, with a
            // zero side left blank, so 10, 0.2, 0 gives "10(<<+0.2^>>)".
            if (devUp > 0 && devDn == -devUp)
            {
                value = value + "(±" + devUp.ToString() + ")";
            }
            else if (devUp != 0 || devDn != 0)
            {
                value += "(<<";
                if (devUp != 0)
                {
                    value = value + (devUp > 0 ? "+" : "-") + Math.Abs(devUp);
                }

                value += "^";
                if (devDn != 0)
                {
                    value = value + (devDn > 0 ? "+" : "-") + Math.Abs(devDn);
                }

                value += ">>)";
            }

            return value;
        }
    }
}
