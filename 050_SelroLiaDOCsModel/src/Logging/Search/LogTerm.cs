/*
 * Represents one search condition over log records: a log field, a comparison operator and a
 * value. The value lives in a private field reached through the base class's value hooks; for list
 * operators it holds a list of parsed items, otherwise a single parsed value. ReadXml resolves the
 * field by name, aligns the operator with the field's own operator of the same type, then parses
 * the value from an attribute or from nested elements; WriteXml emits the same layout. The
 * operator builds the server-side search item, and local matching against objects is not
 * supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Internal.Search;
using Path = SelroLia.DOCs.Model.Search.Path;
using TermGroupItem = SelroLia.DOCs.Model.Search.TermGroupItem;
using LogicalOperator = SelroLia.DOCs.Model.Search.LogicalOperator;
using TermGroup = SelroLia.DOCs.Model.Search.TermGroup;

namespace SelroLia.DOCs.Model.Logging.Search
{
    public class LogTerm : Term
    {
        /// <summary>
        /// XML names: the Field attribute carries the field name; a single value goes in a Value
        /// attribute; a list goes in a Values element holding one Value element per item.
        /// </summary>
        private const string _fieldString = "Field";
        private const string _valueString = "Value";
        private const string _valuesString = "Values";

        private object _value;

        #region Конструкторы

        public LogTerm()
        {
        }

        public LogTerm(LogicalOperator logicalOperator)
            : base(logicalOperator)
        {
        }

        public LogTerm(TermGroup owner)
            : base(owner)
        {
        }

        public LogTerm(TermGroup owner, LogicalOperator logicalOperator)
            : base(owner, logicalOperator)
        {
        }

        /// <summary>
        /// Stores field, operator and value as given, with no parsing or validation until IsValid
        /// is called.
        /// </summary>
        public LogTerm(LogField field, ComparisonOperator @operator, object value = null)
        {
            Field = field;
            Operator = @operator;
            _value = value;
        }

        /// <summary>
        /// Copy constructor used by Clone; the base copies the shared term state, then the field
        /// and value are taken from the source.
        /// </summary>
        public LogTerm(LogTerm source, TermGroup owner)
            : base(source, owner)
        {
            Field = source.Field;
            _value = source.Value;
        }

        #endregion

        #region Свойства

        public LogField Field
        {
            get;
            set;
        }

        /// <summary>
        /// Null while no field is assigned.
        /// </summary>
        public override string ParameterName => Field?.Name;

        #endregion

        #region Методы

        protected override bool ValidateParameter()
        {
            return Field != null;
        }

        protected override object GetValue()
        {
            return _value;
        }

        protected override void SetValue(object value)
        {
            _value = value;
        }

        /// <summary>
        /// Log terms are only evaluated by the server search, so in-memory matching throws.
        /// </summary>
        protected override bool MatchCore(object obj, MacroContext formulaContext = null)
        {
            throw new NotSupportedException();
        }

        protected override bool IsValid(MacroContext formulaContext, bool throwOnError)
        {
            if (!base.IsValid(formulaContext, throwOnError))
                return false;

            // The operator must be one that the field itself offers.
            if (!Field.GetComparisonOperators().Contains(Operator))
            {
                if (throwOnError)
                    throw new TermGroupItemNotValidException(string.Format(Resources.Strings.Messages.OperatorCannotBeAppliedToParameter, Operator, Field), this);

                return false;
            }

            // Operators without a second operand need no value check.
            if (!Operator.SupportsSecondOperand)
                return true;

            var secondValue = (object)Value;

            // For list operators only the first item's type is checked; an empty or non-enumerable
            // value becomes null here.
            if (Operator.RequireValueList)
                secondValue = (secondValue as IEnumerable<object>)?.FirstOrDefault();

            // A missing value is acceptable only for a nullable field.
            if (secondValue == null)
                return Field.Nullable;

            var secondValueType = secondValue.GetType();

            // Reference objects are sent to the server as their Guid (see GetServerTermValue), so
            // they are checked as Guid.
            if (secondValueType.IsInherit<ReferenceObject>())
                secondValueType = typeof(Guid);

            // Requires an exact type match: for example, an int value against a field whose
            // language type is long fails.
            return Field.Type.LanguageType == secondValueType;
        }

        #endregion

        #region Сериализация

        protected override void ReadXml(XmlReader reader)
        {
            // The base reads the common attributes, including the operator, before the field and
            // value are resolved here.
            base.ReadXml(reader);

            var fieldName = reader.GetAttribute(_fieldString);

            Field = LogManager.FindField(fieldName);

            // Cleared first, so any path that parses nothing leaves the value null.
            _value = null;

            var multipleValue = false;
            var operatorWithCustomValue = Operator as ISupportSecondOperatorCustomValue;

            if (Operator != null && Operator.SupportsSecondOperand)
            {
                // Custom operators are kept as read; other operators are replaced by the field's
                // instance of the same type, and the custom-value interface is queried again for
                // that instance.
                if (Operator.Type != ComparisonOperatorType.Custom && Field != null)
                {
                    var correctOperator = Field.GetComparisonOperators().Find(op => op.Type == Operator.Type);

                    if (!ReferenceEquals(correctOperator, Operator))
                    {
                        Operator = correctOperator;
                        operatorWithCustomValue = Operator as ISupportSecondOperatorCustomValue;
                    }
                }

                multipleValue = Operator.RequireValueList;

                // A single value is parsed from the attribute with the invariant culture; if the
                // field name is unknown, the value stays null.
                if (!multipleValue && Field != null)
                {
                    if (operatorWithCustomValue == null)
                        _value = Field.Parse(reader.GetAttribute(_valueString), System.Globalization.CultureInfo.InvariantCulture, Operator);
                    else
                        _value = operatorWithCustomValue.ParseTermValue(reader.GetAttribute(_valueString));
                }
            }

            // Checked before ReadStartElement, because the reader moves past the element
            // afterwards.
            var isEmptyRoot = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmptyRoot)
                return;

            // A Values element is parsed only for list operators; otherwise its whole subtree is
            // skipped.
            if (reader.IsStartElement(_valuesString))
            {
                if (multipleValue)
                {
                    var isEmpty = reader.IsEmptyElement;

                    reader.ReadStartElement(_valuesString);

                    if (!isEmpty)
                    {
                        var valueList = new List<object>();

                        while (reader.IsStartElement(_valueString))
                        {
                            var valueString = reader.ReadElementContentAsString();

                            if (operatorWithCustomValue == null)
                            {
                                // List items are parsed with no culture, unlike the attribute
                                // value, and are dropped when the field is unknown.
                                if (Field != null)
                                    valueList.Add(Field.Parse(valueString, null, Operator));
                            }
                            else
                                valueList.Add(operatorWithCustomValue.ParseTermValue(valueString));
                        }

                        reader.ReadEndElement();

                        // An empty Values element leaves the value null rather than an empty list.
                        _value = valueList;
                    }
                }
                else
                    reader.Skip();
            }

            // Consumes the closing tag of the term element itself.
            reader.ReadEndElement();
        }

        protected override void WriteXml(XmlWriter writer)
        {
            base.WriteXml(writer);

            // Without a field, only the base attributes are written and the value is omitted.
            if (Field == null)
                return;

            writer.WriteAttributeString(_fieldString, Field.FieldName);

            // A value is written only when the operator takes a second operand and a value is set.
            if (Operator != null && Operator.SupportsSecondOperand && _value != null)
            {
                var operatorWithCustomValue = Operator as ISupportSecondOperatorCustomValue;

                if (Operator.RequireValueList)
                {
                    // Under a list operator, a value that is not enumerable is not written at all.
                    if (_value is IEnumerable valueList)
                    {
                        writer.WriteStartElement(_valuesString);

                        foreach (var value in valueList)
                        {
                            if (operatorWithCustomValue == null)
                                writer.WriteElementString(_valueString, Field.ConvertToString(value));

                            else
                                writer.WriteElementString(_valueString, operatorWithCustomValue.SerializeTermValue(value));
                        }

                        writer.WriteEndElement();
                    }
                }
                else
                {
                    // A single value goes into an attribute, mirroring how ReadXml reads it.
                    if (operatorWithCustomValue == null)
                        writer.WriteAttributeString(_valueString, Field.ConvertToString(_value));
                    else
                        writer.WriteAttributeString(_valueString, operatorWithCustomValue.SerializeTermValue(_value));
                }
            }
        }

        #endregion

        #region Клонирование

        /// <inheritdoc />
        public override TermGroupItem Clone(TermGroup owner)
        {
            return new LogTerm(this, owner);
        }

        #endregion

        #region С/С

        internal override SelroLia.DOCs.Data.Search.TermGroupItem ToServerItem(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
        {
            // The operator decides the server-side shape of the condition and receives this term
            // to read its field and value.
            return Operator.GetServerItem(this, formulaContext);
        }

        /// <summary>
        /// Log terms add nothing to load options or configuration settings.
        /// </summary>
        internal override void BuildLoadOptions(MacroContext formulaContext, ref Path.LoadOptions.LoadOptionsParameters loadOptions)
        {
        }

        internal override void BuildConfigurationSettings(MacroContext formulaContext, ref ConfigurationSettings configurationSettings)
        {
        }

        internal override SearchTerm CreateSearchTerm()
        {
            // The server identifies the log field by its FieldName, so this requires a field to be
            // set.
            return new SearchTerm { First = new LogSearchField(Field.FieldName) };
        }

        internal override object GetServerTermValue(object value)
        {
            // Reference objects are reduced to their Guid before the base converts the value.
            if (value is ReferenceObject refObjValue)
                value = refObjValue.Guid;

            return base.GetServerTermValue(value);
        }

        #endregion
    }
}
