/*
 * Wraps one technological parameter record whose text Expression yields a Value string, and reads
 * or edits parts of those strings in place with regular expressions: a leading nominal number, a
 * tolerance marker in the Expression and a <<upper^lower>> allowance block in the Value. Numbers
 * are parsed with the current culture first and the invariant culture second. When the parameter
 * belongs to a StructuredTechnologicalStep, saving or deleting it rewrites the matching span in
 * the step's HTML text, found through the step's text template tree. Edits from outside go through
 * Change or a ChangingManager, which open an edit session only when none is already open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using HtmlAgilityPack;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.Macros;
using SelroLia.Model.Technology.MeasureUnits;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.TextEditor;
using SelroLia.Model.Technology.Types;

namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalParameters
{
    public class TechnologicalParameter : BaseMechanicalParameter<TechnologicalParametersReference>,
        IMechanicalParameter,
        ITechnologicalParameterParametersProvider,
        ITechnologicalObjectParametersProvider,
        ICalculatedTechnologicalParameterWithUnit,
        IComputableParameter
    {
        /// <summary>
        /// Fixed GUIDs that pick each stored value out of ParameterValues; Name, Expression and
        /// Value are handed to the base class through NameGuid, ExpressionGuid and ValueGuid.
        /// </summary>
        public static class TechnologicalParameterParameters
        {
            public static readonly Guid Name = new Guid("9b40934d-1718-4aa1-9b0e-d7fce158a73e");
            public static readonly Guid Expression = new Guid("08ea33de-0d7d-4cd7-abf1-d67875845470");
            public static readonly Guid Value = new Guid("fdc52efc-82de-430a-9c5b-a777b9680cca");
            public static readonly Guid RoughnessClass = new Guid("12abe0aa-53d7-4179-80b6-7a39417045f9");
            public static readonly Guid Description = new Guid("fc1699fc-e2ed-467b-ae67-ec25eef673ae");
            public static readonly Guid IsMain = new Guid("901d2ba2-564a-4505-86ef-aad1b84cb2dd");
            public static readonly Guid MeasureUnit = new Guid("656b3ff9-8357-4fd8-b393-1cbb620b1cd8");
        }

        /// <summary>
        /// Matches only a number at the very start of Value, with "." or "," allowed as the decimal
        /// mark, so "25.4 mm" yields "25.4".
        /// </summary>
        private static Regex _nominalValueParser = new Regex("^\\d+([\\.,]\\d+)?", RegexOptions.Compiled);
        /// <summary>
        /// Splits an Expression around a tolerance marker: text before it, then " + Доп[" plus one
        /// character, letters, digits, one character and "]", then the rest. For `L + Доп["h7"]`
        /// the groups are litera "h" and qualitet "7", and the single-character groups take the
        /// quotes.
        /// </summary>
        private static Regex _qualitetExpressionParser = new Regex("^(?<start>.*)(?<qualstart>\\s*[+]\\s*Доп\\[.)(?<litera>[a-zA-Z]+)(?<qualitet>\\d+)(?<qualend>.\\])(?<end>.*)", RegexOptions.Compiled);
        /// <summary>
        /// Matches an allowance block such as &lt;&lt;+0.1^-0.05&gt;&gt;; either side may be empty,
        /// as in &lt;&lt;^-0.2&gt;&gt;, and an empty side later parses as 0.
        /// </summary>
        private static Regex _allowanceValueParser = new Regex("\\<\\<(?<upper>([+-]\\d+([\\.,]\\d+)?)?)\\^(?<lower>([+-]\\d+([\\.,]\\d+)?)?)\\>\\>", RegexOptions.Compiled);

        private ITechnologicalProcessParametersProvider _technologicalProcess;
        private string _literaQualitet = string.Empty;
        /// <summary>
        /// Letter used when a new tolerance marker is appended and Litera is empty.
        /// </summary>
        private string _defaultLiteraQualitet = "h";
        private int _roughnessClass = -1;

        public TechnologicalParameter(TechnologicalParametersReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Looks for the nearest ancestor that provides process parameters, starting at
        /// MasterObject's parent, so MasterObject itself is never tested. A found result is cached,
        /// but a failed search stores nothing and runs again on the next read.
        /// </summary>
        public ITechnologicalProcessParametersProvider TechnologicalProcess
        {
            get
            {
                if (_technologicalProcess == null && MasterObject != null)
                {
                    TechnologyElement element = MasterObject as TechnologyElement;
                    while (element != null)
                    {
                        element = element.Parent as TechnologyElement;
                        if (element is ITechnologicalProcessParametersProvider)
                        {
                            _technologicalProcess = element as ITechnologicalProcessParametersProvider;
                            break;
                        }
                    }
                }
                return _technologicalProcess;
            }
        }

        /// <summary>
        /// Returns the leading number of Value, or 0 when Value does not start with digits or
        /// neither culture can parse them.
        /// </summary>
        public double Nominal
        {
            get
            {
                Match match = _nominalValueParser.Match((string)Value);
                if (match.Success)
                {
                    double nominal;
                    if (double.TryParse(match.Value, out nominal)
                        || double.TryParse(match.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out nominal))
                    {
                        return nominal;
                    }
                }
                return 0d;
            }
            // Replaces the leading number when there is one; otherwise it prepends the number, so
            // 10 written into "abc" gives "10abc". The number is formatted with the current
            // culture.
            set
            {
                string nominal = value.ToString();
                if (_nominalValueParser.IsMatch((string)Value))
                {
                    Value.Value = _nominalValueParser.Replace((string)Value, nominal);
                    return;
                }
                Value.Value = nominal + Value.Value;
            }
        }

        public string Litera
        {
            get { return _literaQualitet; }
            set { _literaQualitet = value; }
        }

        /// <summary>
        /// Takes the digits from the Expression's tolerance marker. With no marker, or digits that
        /// do not parse, it falls back to GetParentKvalitet, and when that returns -1, to
        /// GetDefaultKvalitet.
        /// </summary>
        public int Qualitet
        {
            get
            {
                Match match = _qualitetExpressionParser.Match((string)Expression);
                int qualitet;
                if (match.Success && int.TryParse(match.Groups["qualitet"].Value, out qualitet))
                {
                    return qualitet;
                }
                qualitet = GetParentKvalitet();
                if (qualitet == -1)
                {
                    return GetDefaultKvalitet();
                }
                return qualitet;
            }
            // With a marker present and a different value, 0 removes the whole marker and any
            // other value rewrites its digits. An empty Litera keeps the existing letters through
            // the ${litera} substitution. With no marker, only a positive value appends a new one,
            // for example ` + Доп["h7"]`; zero or a negative value leaves the Expression
            // unchanged.
            set
            {
                if (_qualitetExpressionParser.IsMatch((string)Expression))
                {
                    if (Qualitet != value)
                    {
                        if (value == 0)
                        {
                            Expression.Value = _qualitetExpressionParser.Replace((string)Expression, "${start}${end}");
                            return;
                        }
                        string litera = string.IsNullOrEmpty(Litera) ? "${litera}" : Litera;
                        Expression.Value = _qualitetExpressionParser.Replace((string)Expression,
                            "${start}${qualstart}" + litera + value.ToString() + "${qualend}${end}");
                    }
                }
                else if (value > 0)
                {
                    string litera = string.IsNullOrEmpty(Litera) ? _defaultLiteraQualitet : Litera;
                    Expression.Value = string.Format(Expression.Value + " + Доп[\"{0}{1}\"]", litera, value);
                }
            }
        }

        /// <summary>
        /// The base class value wins when it is positive. Otherwise the stored roughness-class
        /// parameter is used if the record has that slot, and the base value is returned if it does
        /// not.
        /// </summary>
        public int RoughnessClass
        {
            get
            {
                _roughnessClass = base.RoughnessClass;
                if (_roughnessClass <= 0 && RoughnessClassParameter != null)
                {
                    _roughnessClass = RoughnessClassParameter.Value;
                }
                return _roughnessClass;
            }
            // Writes nothing when the record has no roughness-class slot.
            set
            {
                if (RoughnessClassParameter != null)
                {
                    RoughnessClassParameter.Value = value;
                }
            }
        }

        public string RoughnessDescription
        {
            get { return RoughnessText; }
            // Empty input is ignored, and an Expression that already holds roughness text is left
            // alone, so this only adds and never replaces. From an empty Expression, "Ra 3.2"
            // becomes `Шер["Ra 3.2"].` followed by a fixed display suffix. A non-blank Expression
            // gets " + " in front of the new term.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                if (string.IsNullOrEmpty(ParameterExpressionParser.GetRoughnessTextFromExpression((string)Expression)))
                {
                    string separator = !string.IsNullOrWhiteSpace((string)Expression) ? " + " : string.Empty;
                    Expression.Value = Expression.Value + string.Format("{0}Шер[\"{1}\"].{2}Отображать", separator, value, "Не");
                }
            }
        }

        /// <summary>
        /// Reads the part before "^" in the allowance block. For "10&lt;&lt;+0.1^-0.05&gt;&gt;" it
        /// gives 0.1, and for an empty side or a missing block it gives 0.
        /// </summary>
        public double UpperAllowance
        {
            get
            {
                Match match = _allowanceValueParser.Match((string)Value);
                double allowance;
                if (match.Success && (double.TryParse(match.Groups["upper"].Value, out allowance)
                    || double.TryParse(match.Groups["upper"].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out allowance)))
                {
                    return allowance;
                }
                return 0d;
            }
            // Zero becomes an empty side and positive values get an explicit "+". The ${lower}
            // substitution keeps the other side as it was. With no existing block nothing is
            // written, because the setter never inserts one.
            set
            {
                string allowance = string.Empty;
                if (value != 0d)
                {
                    allowance = value > 0d ? "+" + value.ToString() : value.ToString();
                }
                allowance = "<<" + allowance + "^${lower}>>";
                if (_allowanceValueParser.IsMatch((string)Value))
                {
                    Value.Value = _allowanceValueParser.Replace((string)Value, allowance);
                }
            }
        }

        /// <summary>
        /// Same as UpperAllowance but reads the part after "^"; for "10&lt;&lt;+0.1^-0.05&gt;&gt;"
        /// it gives -0.05.
        /// </summary>
        public double LowerAllowance
        {
            get
            {
                Match match = _allowanceValueParser.Match((string)Value);
                double allowance;
                if (match.Success && (double.TryParse(match.Groups["lower"].Value, out allowance)
                    || double.TryParse(match.Groups["lower"].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out allowance)))
                {
                    return allowance;
                }
                return 0d;
            }
            // Mirror of the UpperAllowance setter. It keeps ${upper} and only edits an existing
            // block.
            set
            {
                string allowance = string.Empty;
                if (value != 0d)
                {
                    allowance = value > 0d ? "+" + value.ToString() : value.ToString();
                }
                allowance = "<<${upper}^" + allowance + ">>";
                if (_allowanceValueParser.IsMatch((string)Value))
                {
                    Value.Value = _allowanceValueParser.Replace((string)Value, allowance);
                }
            }
        }

        /// <summary>
        /// Uses GetParameter rather than the indexer, and the callers check the result for null, so
        /// a record without this slot is handled.
        /// </summary>
        public Int32Parameter RoughnessClassParameter =>
            (Int32Parameter)ParameterValues.GetParameter(TechnologicalParameterParameters.RoughnessClass);

        public StringParameter Description =>
            (StringParameter)ParameterValues[TechnologicalParameterParameters.Description];

        public BooleanParameter IsMain =>
            (BooleanParameter)ParameterValues[TechnologicalParameterParameters.IsMain];

        string ITechnologicalParameterParametersProvider.Name
        {
            get { return (string)Name; }
            set { Name.Value = value; }
        }

        /// <summary>
        /// Writes the input as the Expression first, then reads Value. If Value is empty, it writes
        /// the input again as a quoted string literal, and if Value is still empty it stores the
        /// raw input directly into Value.
        /// </summary>
        string ITechnologicalParameterParametersProvider.Value
        {
            get { return (string)Value; }
            set
            {
                Expression.Value = value;
                if (string.IsNullOrEmpty((string)Value) && !string.IsNullOrEmpty(value))
                {
                    Expression.Value = string.Format("\"{0}\"", value);
                    if (string.IsNullOrEmpty((string)Value))
                    {
                        Value.Value = value;
                    }
                }
            }
        }

        double ITechnologicalParameterParametersProvider.Nominal
        {
            get { return Nominal; }
            set { Nominal = value; }
        }

        string ITechnologicalParameterParametersProvider.Litera
        {
            get { return Litera; }
            set { Litera = value; }
        }

        int ITechnologicalParameterParametersProvider.Qualitet
        {
            get { return Qualitet; }
            set { Qualitet = value; }
        }

        int ITechnologicalParameterParametersProvider.RoughnessClass
        {
            get { return RoughnessClass; }
            set { RoughnessClass = value; }
        }

        string ITechnologicalParameterParametersProvider.RoughnessDescription
        {
            get { return RoughnessDescription; }
            set { RoughnessDescription = value; }
        }

        double ITechnologicalParameterParametersProvider.UpperAllowance
        {
            get { return UpperAllowance; }
            set { UpperAllowance = value; }
        }

        double ITechnologicalParameterParametersProvider.LowerAllowance
        {
            get { return LowerAllowance; }
            set { LowerAllowance = value; }
        }

        /// <summary>
        /// Always -1 for this type, regardless of the tolerance marker that Qualitet reads.
        /// </summary>
        int IMechanicalParameter.Kvalitet => -1;

        protected override IParameterMacro CreateParameterMacro(string expression, string defaultValue)
        {
            return new ParameterMacro<TechnologicalParameterMacroProvider, TechnologicalParameterContext, TechnologicalParametersReference>(
                new TechnologicalParameterContext(this), expression, defaultValue);
        }

        protected override Guid NameGuid => TechnologicalParameterParameters.Name;

        protected override Guid ExpressionGuid => TechnologicalParameterParameters.Expression;

        protected override Guid ValueGuid => TechnologicalParameterParameters.Value;

        protected override string GetDefaultKvalitetString()
        {
            return string.Empty;
        }

        protected override string GetDefaultRoughnessClassString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Pushes the current Value into the owning step's HTML before the base save, so the step
        /// text is changed in the same save.
        /// </summary>
        protected override void OnSave(bool isAdded)
        {
            StructuredTechnologicalStep step = MasterObject as StructuredTechnologicalStep;
            if ((object)step != null)
            {
                ProcessParameter(step, Value.Value);
            }
            base.OnSave(isAdded);
        }

        /// <summary>
        /// The base delete runs first. Then, for a step master only, the parameter's span is
        /// blanked (or its optional block hidden) and the reference raises ObjectDeleted.
        /// </summary>
        protected override void OnDelete()
        {
            base.OnDelete();
            StructuredTechnologicalStep step = MasterObject as StructuredTechnologicalStep;
            if ((object)step != null)
            {
                ProcessParameter(step, string.Empty);
                Reference.RaiseObjectDeleted();
            }
        }

        /// <summary>
        /// Returns every object in the reference whose class inherits from this object's class,
        /// including objects of the same class.
        /// </summary>
        protected override IEnumerable<ReferenceObject> GetSameTypeObjects()
        {
            return Reference.Objects
                .OfType<ReferenceObject>()
                .Where(o => o.Class.IsInherit(Class.Guid));
        }

        /// <summary>
        /// Recalculates Value before the base handler runs, so the base handler sees the new Value.
        /// </summary>
        protected override void OnExpressionChanged()
        {
            RecalculateValue();
            base.OnExpressionChanged();
        }

        /// <summary>
        /// Breadth-first search of the step's template tree for the first parameter node whose name
        /// equals this parameter's name. Only that first match is updated, and if there is no match
        /// the step text is left unchanged.
        /// </summary>
        private void ProcessParameter(StructuredTechnologicalStep step, string value)
        {
            TextObjectBase root = SyntaxTreeFactory.CreateTree((string)step.CustomStepTextTemplate);
            string html = step.Text.GetString();
            // The HTML marks each parameter span with a title attribute of "Parameter " followed
            // by the name.
            string searchString = string.Format("Parameter {0}", Name);

            Queue<TextObjectBase> queue = new Queue<TextObjectBase>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                TextObjectBase node = queue.Dequeue();
                ParameterTextObject parameterNode = node as ParameterTextObject;
                if (parameterNode != null && parameterNode.Name.Equals(Name.Value))
                {
                    UpdateParameter(html, searchString, node, value, step);
                    return;
                }
                foreach (TextObjectBase child in node.TextObjects)
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Edits the step HTML with HtmlAgilityPack and writes the whole document back into
        /// step.Text. It returns without writing when the HTML has no spans or none has the exact
        /// title.
        /// </summary>
        private void UpdateParameter(string html, string searchString, TextObjectBase nodeFromQueue, string value, StructuredTechnologicalStep step)
        {
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);

            HtmlNodeCollection spans = document.DocumentNode.SelectNodes("//span");
            if (spans == null)
            {
                return;
            }

            HtmlNode parameterNode = spans.FirstOrDefault(n =>
                n.Attributes.Contains("title") && n.Attributes["title"].Value.Equals(searchString));
            if (parameterNode == null)
            {
                return;
            }

            bool isOptional = false;
            HtmlNode optionalNode = null;
            // The walk up starts at the matched node itself, so the parameter counts as optional
            // if it or any ancestor is an OptionalTextObject.
            for (TextObjectBase node = nodeFromQueue; node != null; node = node.Parent)
            {
                if (node is OptionalTextObject)
                {
                    isOptional = true;
                    optionalNode = spans.FirstOrDefault(n =>
                        n.Attributes.Contains("title") && n.Attributes["title"].Value.Contains("OptionalText " + Name.Value));
                    break;
                }
            }

            // For an optional parameter with an empty value, the wrapping block is hidden and the
            // old inner HTML is kept. The style changes only when the wrapping span already has a
            // style attribute.
            if (isOptional && string.IsNullOrEmpty(value))
            {
                if (optionalNode != null && optionalNode.Attributes.Contains("style"))
                {
                    optionalNode.Attributes["style"].Value = "display: none;";
                }
            }
            else if (isOptional)
            {
                // A non-empty value replaces the hiding style, so a display: none set earlier no
                // longer applies, and then the text is filled in.
                if (optionalNode != null && optionalNode.Attributes.Contains("style"))
                {
                    optionalNode.Attributes["style"].Value = "inline;";
                }
                parameterNode.InnerHtml = value;
            }
            else
            {
                // A parameter that is not optional is always overwritten, even with an empty
                // value.
                parameterNode.InnerHtml = value;
            }

            StringBuilder builder = new StringBuilder();
            StringWriter writer = new StringWriter(builder);
            document.Save(writer);
            step.Text.Value = builder.ToString();
        }

        public IParameterChangingManager GetChangingManager()
        {
            return new ChangingManager(this);
        }

        /// <summary>
        /// A NaN from the converter means no conversion, so the raw calculated string is kept.
        /// Otherwise the result is fixed to three decimals in the current culture, so 12.34567
        /// becomes "12.346". The write is nested inside a Modify of the Master object.
        /// </summary>
        public void CalculateWithUnit(IUnitConverterService unitConverterService)
        {
            string value = CalculateValue();
            double converted = unitConverterService.Convert(value, this);
            if (!double.IsNaN(converted))
            {
                value = converted.ToString("F3");
            }

            Master.Modify<DesktopObject>(master =>
            {
                this.Modify<TechnologicalParameter>(p =>
                {
                    p.Value.Value = value;
                }, true, false, false);
            }, true, false, false);
        }

        public Guid GetUnitObjectGuid()
        {
            return this[TechnologicalParameterParameters.MeasureUnit].GetGuid();
        }

        /// <summary>
        /// Opens an edit session only when none is open, writes Expression before Value, then calls
        /// EndChanges. On any exception it cancels the pending changes and rethrows.
        /// </summary>
        public void Change(string expression, string value)
        {
            try
            {
                if (!Changing)
                {
                    BeginChanges(true);
                }
                Expression.Value = expression;
                Value.Value = value;
                EndChanges();
            }
            catch (Exception)
            {
                CancelChanges();
                throw;
            }
        }

        /// <summary>
        /// Edit helper whose properties read through to the live parameter and whose Name and
        /// Expression setters write to it at once. The constructor's assignments copy equal values,
        /// so SetValue returns early and nothing is written.
        /// </summary>
        private class ChangingManager : IParameterChangingManager
        {
            public ChangingManager(TechnologicalParameter parameter)
            {
                Parameter = parameter;
                Name = (string)parameter.Name;
                Expression = (string)parameter.Expression;
                Value = (string)parameter.Value;
            }

            public string Name
            {
                get { return (string)TechnologicalParameter.Name; }
                set { SetValue(TechnologicalParameter.Name.ParameterInfo, value); }
            }

            public string Expression
            {
                get { return (string)TechnologicalParameter.Expression; }
                set { SetValue(TechnologicalParameter.Expression.ParameterInfo, value); }
            }

            public string Value
            {
                get { return (string)TechnologicalParameter.Value; }
                set { }
            }

            public ReferenceObject Parameter { get; private set; }

            private TechnologicalParameter TechnologicalParameter => Parameter as TechnologicalParameter;

            /// <summary>
            /// Writes Name and Expression back inside its own edit session when no session is open,
            /// after reloading a stale object, and leaves an existing session open.
            /// </summary>
            public void Flush()
            {
                bool beginChanges = !TechnologicalParameter.Changing;
                if (beginChanges)
                {
                    ValidateIsActual();
                    TechnologicalParameter.BeginChanges(true);
                }
                TechnologicalParameter.Name.Value = Name;
                TechnologicalParameter.Expression.Value = Expression;
                if (beginChanges)
                {
                    TechnologicalParameter.EndChanges();
                }
                Value = (string)TechnologicalParameter.Value;
            }

            /// <summary>
            /// Skips the write when the object cannot be edited or already holds an equal value.
            /// Like Flush, it ends only a session it began itself.
            /// </summary>
            private void SetValue(ParameterInfo info, object value)
            {
                if (!TechnologicalParameter.CanEdit)
                {
                    return;
                }
                if (Equals(TechnologicalParameter[info].Value, value))
                {
                    return;
                }

                bool beginChanges = !TechnologicalParameter.Changing;
                if (beginChanges)
                {
                    ValidateIsActual();
                    TechnologicalParameter.BeginChanges(true);
                }
                TechnologicalParameter[info].Value = value;
                if (beginChanges)
                {
                    TechnologicalParameter.EndChanges();
                }
            }

            /// <summary>
            /// After a reload, Parameter points to the reloaded object. The TechnologicalParameter
            /// property re-reads Parameter on each use, so the following BeginChanges and writes go
            /// to the reloaded object.
            /// </summary>
            private void ValidateIsActual()
            {
                if (Parameter.IsNotActual)
                {
                    ReferenceObject reloaded;
                    Parameter.Reload(out reloaded);
                    if (reloaded != null)
                    {
                        Parameter = reloaded;
                    }
                }
            }
        }
    }
}
