using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.TextTokenizer
{
    /// <summary>
    /// Оценивает строковый шаблон шага и возвращает итоговую строку. Можно проверить наличие неизвестных параметров в шаблоне
    /// </summary>
    internal class StepTextEvaluator : IStepTextTokenizer
    {
        /// <summary>
        /// Шаблон регулярного выражения для поиска всех параметров в строке
        /// </summary>
        const string allParameterSearchPattern = @"(?<parameterName>" + "(\\{){1}[^0-9\\W_]+([^\\{\\}\\n\\r\\s])*(\\}){1})";

        /// <summary>
        /// Matches a bracketed optional block that holds at least one {parameter}. CompileText
        /// drops the whole block when that parameter has no value.
        /// </summary>
        const string nullableTextBlockSearchPattern =
            @"(?<nullableTextBlock>\[{1}(([^\]\[]|\nullableTextBlock)*(?<testingParameter>\{[\w\*]+\}){1}([^\]\[]|\nullableTextBlock)*)\]{1})+";

        /// <summary>
        /// Takes the name part of a dotted parameter. For "{Size.Nominal}" the match is "{Size.",
        /// and trimming one character from each end gives "Size".
        /// </summary>
        const string parameterNamePattern = @"\{\w*\.";
        /// <summary>
        /// Takes the option part. For "{Size.Nominal}" the match is ".Nominal}", and trimming gives
        /// "Nominal".
        /// </summary>
        const string parmaeterOptionPattern = @"\.[а-яА-Яa-zA-Z]*\}";

        /// <summary>
        /// Классы для создания и выполнения регулярных выражений. 
        /// Объекты этого класса предназначены для семантического поиска и манипулирования с не фиксированным текстом, 
        /// в отличие от обычных методов поиска, таких как IndexOf и Contains, 
        /// которые работают с фиксированным текстом.
        /// </summary>
        private readonly Regex parametersRegex = new Regex(allParameterSearchPattern, RegexOptions.Multiline);
        private readonly Regex nullableTextBlockRegex = new Regex(nullableTextBlockSearchPattern, RegexOptions.Multiline | RegexOptions.ExplicitCapture);
        private readonly Regex parameterNameRegex = new Regex(parameterNamePattern, RegexOptions.Compiled);
        private readonly Regex parameterOptionRegex = new Regex(parmaeterOptionPattern, RegexOptions.Compiled);

        /// <summary>
        /// Коллекция всех параметров в шаблоне. Пополняется только вновь появившимися параметрами
        /// </summary>
        private readonly HashSet<InStepTemplateStringParameter> _parameters = new HashSet<InStepTemplateStringParameter>();
        /// <summary>
        /// Неизвестные параметры, для которых не удалось подобрать значение
        /// </summary>
        private readonly HashSet<string> _unknownParameters = new HashSet<string>();
        /// <summary>
        /// Ссылка на провайдер данных из базы данных, заполняющий шаблон
        /// </summary>
        private readonly ITechnologicalStepParametersProvider _step;
        /// <summary>
        /// Внутренняя строка текста, соответствующая текущему шаблону
        /// </summary>
        private string _text;
        /// <summary>
        /// Строковый шаблон, из которого компилируется текст
        /// </summary>
        private string _template;

        /// <summary>
        /// Параметризованная строка. Заполняется согласно данным из базы данных, полученным через переданный в конструктор провайдер
        /// </summary>
        public string Text
        {
            get
            {
                RefreshText();
                return _text;
            }
        }
        
        /// <summary>
        /// Строковый шаблон, из которого компилируется
        /// </summary>
        public string Template
        {
            get
            {
                return _template;
            }
            set
            {
                // The comparison is ordinal and culture-aware. OnTemplateChanged runs only when
                // the text actually differs.
                if (String.Compare(_template, value) != 0)
                {
                    _template = value;
                    OnTemplateChanged(_template);
                }
            }
        }

        /// <summary>
        /// Неизвестные параметры, для которых не удалось получить значение
        /// </summary>
        public IEnumerable<string> UnknownParameters
        {
            get
            {
                return _unknownParameters;
            }
        }

        /// <summary>
        /// Коллекция имён всех параметров, присутствующих в шаблоне, без дубликатов
        /// </summary>
        private IEnumerable<string> AllTemplateParameterNames
        {
            get
            {
                var parameterNames = new HashSet<string>();
                // A name such as "{Size.Nominal}" and a plain "{Size}" both reduce to "Size", so
                // the set holds each base name once.
                foreach (var parameter in _parameters.Select((p) => { return p.Name; }))
                {
                    string name, option;
                    ParseParameterString(parameter, out name, out option);
                    parameterNames.Add(name);
                }

                return parameterNames;
            }
        }

        /// <summary>
        /// Есть ли в шаблоне неизвестные параметры
        /// </summary>
        public bool HasUnknownParameters
        {
            get
            {
                return _unknownParameters.Count != 0;
            }
        }

        public StepTextEvaluator(ITechnologicalStepParametersProvider step)
        {
            _step = step ?? throw new ArgumentNullException(nameof(step));
        }

        protected virtual void OnTemplateChanged(string template)
        {
        }

        public void RefreshParameters()
        {
            RefreshParametersHashSet(Template);
        }

        /// <summary>
        /// Without an option, the braces are trimmed: "{Size}" gives the name "Size" and a null
        /// option. With an option but no name match, the name is null.
        /// </summary>
        private void ParseParameterString(string parameterName, out string name, out string option)
        {
            var optionMatch = parameterOptionRegex.Match(parameterName);
            if (optionMatch.Success)
            {
                option = optionMatch.Value.Substring(1, optionMatch.Value.Length - 2);
                var nameMatch = parameterNameRegex.Match(parameterName);
                if (nameMatch.Success)
                {
                    name = nameMatch.Value.Substring(1, nameMatch.Value.Length - 2);
                    return;
                }
                name = null;
                return;
            }
            name = parameterName.Substring(1, parameterName.Length - 2);
            option = null;
        }

        /// <summary>
        /// Заполняет HashSet всеми необходимыми параметрами из шаблона и контекста, в котором раскрывается таблица
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private void RefreshParametersHashSet(string template)
        {
            // Both sets are cleared first, so every value is looked up again on each refresh.
            _parameters.Clear();
            _unknownParameters.Clear();
            var tempParamList = new HashSet<InStepTemplateStringParameter>();
            foreach (var parameter in GetParameters(template))
            {
                tempParamList.Add(parameter);
            }
            // Разность между множествами: tempParamsList и Parameters.            
            foreach (InStepTemplateStringParameter par in tempParamList.Except(_parameters).Except(_parameters))
            {
                string parameterName = "";
                string optionName = "";

                ParseParameterString(par.Name, out parameterName, out optionName);

                // The name match is case-sensitive. A parameter with no step counterpart is
                // recorded as unknown and keeps an empty Value.
                ITechnologicalParameterParametersProvider stepParameter = _step.Parameters.FirstOrDefault(item => String.Compare(item.Name, parameterName) == 0);

                if (stepParameter == null)
                {
                    _unknownParameters.Add(parameterName);
                    continue;
                }
                switch (optionName)
                {
                    case @"Квалитет":
                        par.Value = stepParameter.Qualitet.ToString();
                        break;
                    case @"Номинал":
                        par.Value = stepParameter.Nominal.ToString();
                        break;
                    case @"КлассШер":
                        par.Value = stepParameter.RoughnessClass.ToString();
                        break;
                    case @"ВО":
                        par.Value = stepParameter.UpperAllowance.ToString();
                        break;
                    case @"НО":
                        par.Value = stepParameter.LowerAllowance.ToString();
                        break;
                    // With a null or unrecognised option, the parameter's plain Value is used.
                    default: 
                        par.Value = stepParameter.Value;
                        break;
                }
            }

            // Because _parameters was emptied above, this IntersectWith/UnionWith pair leaves it
            // equal to tempParamList.
            _parameters.IntersectWith(tempParamList);
            _parameters.UnionWith(tempParamList);
        }

        /// <summary>
        /// Находит все параметры в шаблоне
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private IEnumerable<InStepTemplateStringParameter> GetParameters(string template)
        {
            if (!String.IsNullOrWhiteSpace(template))
            {
                MatchCollection mathcResult = parametersRegex.Matches(template);
                foreach (Match m in mathcResult)
                {
                    Group group = m.Groups["parameterName"];
                    yield return new InStepTemplateStringParameter(group.Value);
                }
            }
        }

        /// <summary>
        /// Есть ли в шаблоне дубликаты параметров. Такое возможно, если в шаблоне одинаковые параметры имеют 
        /// разные опции, ведь в по части строки "{Qualitet}" можно найти в строке "{Qualitet.Nominal}". 
        /// </summary>
        public bool ContainsDuplicateParameters
        {
            get
            {
                // A parameter used both plainly and with options counts more than once in the
                // matches but only once by base name. For example, "{A} {A.Nominal}" gives 2
                // against 1.
                return GetParameters(_template).Count() != AllTemplateParameterNames.Count();
            }
        }

        /// <summary>
        /// Убирает из шаблона дубликаты
        /// </summary>
        /// <returns></returns>
        public string GetTemplateWithoutDuplicates()
        {
            if (String.IsNullOrWhiteSpace(_template))
            {
                return _template;
            }

            string templateCopy = _template;

            // Every occurrence after the first of each base name is renamed to name_1, name_2 and
            // so on, one at a time, until none is left.
            foreach (string parameter in AllTemplateParameterNames)
            {
                int prevPos = 0;
                int duplicatesCount = 0;

                do
                {
                    prevPos = FindRepeatParameter(templateCopy, parameter);
                    if (prevPos >= 0)
                    {
                        Regex regex = new Regex("{" + parameter);
                        // Only one replacement is made, starting at the found position, so the
                        // first occurrence keeps its original name.
                        templateCopy = regex.Replace(templateCopy, String.Format(@"{{{0}_{1}", parameter, ++duplicatesCount), 1, prevPos);
                    }
                }
                while (prevPos >= 0);
            }

            return templateCopy;
        }

        /// <summary>
        /// Returns the position of the next occurrence after the first one, or -1. An occurrence
        /// with an option is found before a plain one.
        /// </summary>
        private int FindRepeatParameter(string template, string parameter)
        {
            int dotPos = template.IndexOf("{" + parameter + ".");
            int bracePos = template.IndexOf("{" + parameter + "}");
            int fistPos = dotPos < 0 ? bracePos : (bracePos < 0 ? dotPos : Math.Min(dotPos, bracePos));

            int curPos = template.IndexOf("{" + parameter + ".", fistPos + parameter.Length);
            if (curPos < 0)
            {
                curPos = template.IndexOf("{" + parameter + "}", fistPos + parameter.Length);
            }
            return curPos;
        }

        /// <summary>
        /// Заново заполняет HashSet параметрами, компилирует итоговый текст
        /// </summary>
        private void RefreshText()
        {
            // Parameters are refreshed before compiling, because CompileText reads _parameters and
            // _unknownParameters.
            RefreshParametersHashSet(Template);
            _text = CompileText(Template);
        }

        /// <summary>
        /// Компилирует чистый текст, параметры заменяет на значения
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        private string CompileText(string template)
        {
            if (String.IsNullOrWhiteSpace(template))
            {
                return String.Empty;
            }

            StringBuilder tempResult = new StringBuilder(template.Length);
            tempResult.Append(template);

            MatchCollection mathcNullableParamBlocks = nullableTextBlockRegex.Matches(template);
            List<KeyValuePair<Group, Group>> nullableParameterBlocks =
                new List<KeyValuePair<Group, Group>>();

            foreach (Match m in mathcNullableParamBlocks)
            {
                nullableParameterBlocks.Add(
                    new KeyValuePair<Group, Group>(
                        m.Groups["testingParameter"],
                        m.Groups["nullableTextBlock"]
                        )
                    );
            }

            // With no optional blocks left, the remaining brackets are stripped and every
            // parameter is substituted. This is the point where the recursion ends.
            if (nullableParameterBlocks.Count == 0)
            {
                tempResult = tempResult.Replace("[", "").Replace("]", "");

                foreach (InStepTemplateStringParameter param in _parameters)
                {
                    tempResult.Replace(param.Name, param.Value);
                }

                return tempResult.ToString();
            }

            StringBuilder compiledParametersResult = new StringBuilder();

            foreach (KeyValuePair<Group, Group> item in nullableParameterBlocks)
            {
                compiledParametersResult.Clear();
                compiledParametersResult.Append(item.Value.Value);

                var nullableParameter = _parameters.FirstOrDefault((p) => { return String.Compare(p.Name, item.Key.Value) == 0; });

                // A block is kept only if its parameter is known and has a value that is neither
                // empty nor "0". Otherwise the whole block, text included, is removed.
                if (nullableParameter != null
                    && !_unknownParameters.Contains(nullableParameter.Name)
                    && !String.IsNullOrEmpty(nullableParameter.Value)
                    && String.Compare(nullableParameter.Value, "0", true) != 0)
                {
                    compiledParametersResult.Replace(item.Key.Value, nullableParameter.Value);
                    // Символы скобок, выделяющие условный блок, уже не нужны, удаляем их
                    compiledParametersResult.Replace("[", "");
                    compiledParametersResult.Replace("]", "");
                }
                else
                {
                    compiledParametersResult.Clear();
                }

                // This replaces every identical copy of the block text, not only this match.
                tempResult = tempResult.Replace(item.Value.Value, compiledParametersResult.ToString());
            }

            // Recursion handles blocks nested inside other blocks. Each pass strips one level
            // until no block matches.
            return CompileText(tempResult.ToString());
        }

        public ITechnologicalParameterParametersProvider GetStepParameterFromString(string str)
        {
            ITechnologicalParameterParametersProvider param = null;
            var parameters = GetParameters(str);
            bool isBreak = false;
            foreach (InStepTemplateStringParameter parameter in parameters
                     )
            {
                foreach (ITechnologicalParameterParametersProvider stepParameter
                         in _step.Parameters)
                {
                    // Options are not split off here, so "{A.Nominal}" trims to "A.Nominal" and
                    // matches only a step parameter with exactly that name. The first match wins.
                    string paramName = parameter.Name.Trim('{', '}');
                    if (stepParameter.Name != paramName)
                        continue;

                    param = stepParameter;
                    isBreak = true;
                    break;
                }

                if (isBreak)
                    break;
            }

            return param;
        }

        /// <summary>
        /// Представляет параметр в шаблоне с его значением
        /// </summary>
        protected class InStepTemplateStringParameter
        {
            /// <summary>
            /// Полное имя параметра без фигурных скобок и пробелов по краям
            /// </summary>
            public string Name { get; private set; }
            /// <summary>
            /// Значение параметра. Пустая строка, если значение не подобрано
            /// </summary>
            public string Value { get; set; }

            public InStepTemplateStringParameter(string name, string value = null)
            {
                if (String.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentNullException(nameof(name));
                }
                Name = name;
                Value = value ?? String.Empty;
            }

            /// <summary>
            /// The hash uses Name only, while Equals also compares Value. Equal objects therefore
            /// still hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return Name.GetHashCode() ^ GetType().GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if ((obj == null) || (GetType() != obj.GetType()))
                {
                    return false;
                }

                InStepTemplateStringParameter par = (InStepTemplateStringParameter)obj;
                return String.Compare(Name, par.Name) == 0 && String.Compare(Value, par.Value) == 0;
            }

            public override string ToString()
            {
                return String.Format(@"{0} - {1}", Name, Value);
            }
        }
    }
}
