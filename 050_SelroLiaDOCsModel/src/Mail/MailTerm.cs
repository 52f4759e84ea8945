/*
 * Defines a mail search condition that pairs a mail field with a comparison operator and a value,
 * which may be a single value or a list. The same condition is checked locally against MailItem
 * objects and also sent as a server search item. IsValid checks that the operator suits the field
 * and that the value matches the field's type. ReadXml and WriteXml store the field name and value
 * as attributes or Values/Value child elements. Reading and user lookup go through
 * Owner.Filter.Connection, so the term must already belong to a group that has a filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search.Path.LoadOptions;

namespace SelroLia.DOCs.Model.Mail
{
	public class MailTerm : Term
	{
		public const string xml_attrField = "Field";
		public const string xml_attrValue = "Value";

		public const string xml_nodeValue = "Value";
		public const string xml_nodeValues = "Values";

		#region Определение свойств

		/// <summary>
		/// Stays null until set; ValidateParameter then fails and WriteXml writes nothing beyond
		/// the base data.
		/// </summary>
		private MailField _field;

		public MailTerm()
		{ }

		public MailTerm(MailField field, ComparisonOperator @operator, object value = null)
		{
			_field = field;
			Operator = @operator;
			_value = value;
		}

		#endregion

		#region Конструкторы

		public MailTerm(LogicalOperator logicalOperator) : base(logicalOperator)
		{ }

		public MailTerm(TermGroup owner) : base(owner)
		{ }

		public MailTerm(TermGroup owner, LogicalOperator logicalOperator) : base(owner, logicalOperator)
		{ }

		/// <summary>
		/// Создает копию экземпляра <see cref="MailTerm"/>
		/// </summary>
		/// <param name="source">Экземпляр, на основе которого будет создан новый экземпляр</param>
		public MailTerm(MailTerm source, TermGroup owner) : base(source, owner)
		{
			_field = source.Field;
			_value = source.Value;
		}

		#endregion

		public MailField Field
		{
			get
			{
				return _field;
			}
			set
			{
				_field = value;
			}
		}

		/// <summary>
		/// Null when no field is set.
		/// </summary>
		public override string ParameterName => _field?.Title;

		protected override bool ValidateParameter()
		{
			return _field != null;
		}

		#region Значение

		private object _value;

		protected override object GetValue()
		{
			return _value;
		}

		protected override void SetValue(object value)
		{
			_value = value;
		}

		#endregion

		#region Сравнение с объектом

		/// <summary>
		/// Returns false for anything that is not a MailItem and for fields the item has no value
		/// for; MailUser values are unwrapped to User before comparing.
		/// </summary>
		protected override bool MatchCore(object obj, MacroContext formulaContext = null)
		{
			var mailItem = obj as MailItem;
			if (mailItem == null)
				return false;

			if (mailItem.TryGetValue(_field, out var fieldValue))
			{
				if (fieldValue is MailUser mailUser)
					fieldValue = mailUser.User;

				// Owner-type operators also receive the account's owner id, so they can compare
				// against the mailbox owner rather than only the stored value.
				if (Operator is IsOwnerOperator isOwnerOperator)
					return isOwnerOperator.Compare(fieldValue, _value, mailItem.Account.OwnerId);

				// When the term holds a User but the item stores a plain string, the string is
				// resolved through TryFindUser so both sides are users before Operator.Compare.
				if ((_value is User) && 
					(fieldValue is string))
				{
					fieldValue = TryFindUser(fieldValue);
				}

				return Operator.Compare(fieldValue, _value);
			}

			return false;
		}

		/// <summary>
		/// Users come back unchanged; non-strings, empty strings or a term without Owner.Filter
		/// give null when defaultNull is true, else the input; other strings are looked up by the
		/// Users reference's default visible parameter.
		/// </summary>
		protected virtual object TryFindUser(object user, bool defaultNull = false)
		{
			if (user == null)
				return null;

			if (user is User)
				return user as User;

			if (!(user is string tName))
				return defaultNull ? null : user;

			if (string.IsNullOrEmpty(tName) ||
				Owner == null ||
				Owner.Filter == null)
			{
				return defaultNull ? null : user;
			}

			return Owner.Filter.Connection.References.Users.FindOne(Owner.Filter.Connection.References.Users.ParameterGroup.DefaultVisibleParameter, tName);
		}

		#endregion

		protected override bool IsValid(MacroContext formulaContext, bool throwOnError)
		{
			if (!base.IsValid(formulaContext, throwOnError))
				return false;

			if (!_field.GetComparisonOperators().Contains(Operator))
			{
				if (throwOnError)
					throw new TermGroupItemNotValidException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.OperatorCannotBeAppliedToParameter, Operator, _field), this);

				return false;
			}

			// A null value is valid only for nullable fields; otherwise the value's runtime type
			// must equal the field's LanguageType exactly, not merely be assignable to it.
			if (Value == null)
				return _field.Nullable;

			return _field.Type.LanguageType == Value.GetType();
		}

		#region ReadXml/WriteXml

		protected override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);

			// Attributes are read before ReadStartElement, because XmlReader exposes them only
			// while positioned on the start element.
			string fieldName = reader.GetAttribute(xml_attrField);
			_field = Owner.Filter.Connection.Mail.GetMailField(fieldName);

			_value = null;
			bool requireValueList = false;
			var secondOperator = Operator as Internal.Search.ISupportSecondOperatorCustomValue;

			if ((Operator != null) && (Operator.SupportsSecondOperand))
			{
				// A non-custom operator is swapped for the field's own operator with the same
				// Type, and the custom-value interface is rechecked on that instance.
				if (Operator.Type != ComparisonOperatorType.Custom)
				{
					if (_field != null)
					{
						var localizedOperator = _field.GetComparisonOperators().Find(c => c.Type == Operator.Type);
						if (localizedOperator != Operator)
						{
							Operator = localizedOperator;
							secondOperator = Operator as Internal.Search.ISupportSecondOperatorCustomValue;
						}
					}
				}

				// The assignment records whether a list is expected; a single value is parsed from
				// the Value attribute with the invariant culture.
				if ((requireValueList = Operator.RequireValueList) == false)
				{
					if (_field != null)
					{
						if (secondOperator == null)
							_value = _field.Parse(Owner.Filter.Connection, reader.GetAttribute(xml_attrValue), System.Globalization.CultureInfo.InvariantCulture, Operator);
						else
							_value = secondOperator.ParseTermValue(reader.GetAttribute(xml_attrValue));
					}
				}
			}
			// Captured before ReadStartElement moves the reader; an empty element has no end tag
			// to read.
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmpty)
				return;

			// A Values element is parsed only when the operator needs a list; otherwise it is
			// skipped whole.
			if (reader.IsStartElement(xml_nodeValues))
			{
				if (requireValueList)
				{
					bool isEmptyValues = reader.IsEmptyElement;

					reader.ReadStartElement(xml_nodeValues);
					if (!isEmptyValues)
					{
						var values = new List<object>();

						while (reader.IsStartElement(xml_nodeValue))
						{
							string stringValue = reader.ReadElementContentAsString();

							if (secondOperator == null)
							{
								// With no resolved field and no custom parser, list entries are
								// dropped.
								if (_field != null)
									values.Add(_field.Parse(Owner.Filter.Connection, stringValue, null, Operator));
							}
							else
							{
								values.Add(secondOperator.ParseTermValue(stringValue));
							}
						}

						reader.ReadEndElement();

						// An empty Values element leaves _value null rather than an empty list.
						_value = values;
					}
				}
				else
				{
					reader.Skip();
				}
			}

			// Closes the term element opened by ReadStartElement.
			reader.ReadEndElement();
		}

		protected override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);

			if (_field == null)
				return;

			// Attributes must be written before any child element, so Field and Value go out ahead
			// of Values.
			writer.WriteAttributeString(xml_attrField, _field.Name);

			// Nothing is written for operators without a second operand or for a null value,
			// matching how ReadXml leaves _value null.
			if (Operator != null && Operator.SupportsSecondOperand && _value != null)
			{
				var secondOperator = Operator as Internal.Search.ISupportSecondOperatorCustomValue;
				if (Operator.RequireValueList)
				{
					// A list operator writes its values only when _value is enumerable, each as a
					// Value child.
					if (_value is System.Collections.IEnumerable enumValues)
					{
						writer.WriteStartElement(xml_nodeValues);

						foreach (object value in enumValues)
						{
							if (secondOperator == null)
								writer.WriteElementString(xml_nodeValue, _field.ConvertToString(value));
							else
								writer.WriteElementString(xml_nodeValue, secondOperator.SerializeTermValue(value));
						}

						writer.WriteEndElement();
					}
				}
				else
				{
					if (secondOperator == null)
						writer.WriteAttributeString(xml_attrValue, _field.ConvertToString(_value));
					else
						writer.WriteAttributeString(xml_attrValue, secondOperator.SerializeTermValue(_value));
				}
			}
		}

		#endregion

		public override TermGroupItem Clone(TermGroup owner)
		{
			return new MailTerm(this, owner);
		}

		internal override Data.Search.TermGroupItem ToServerItem(MacroContext formulaContext, ref References.ConfigurationSettings configurationSettings)
		{
			// For the recipient field with no value, IsNotNull and IsNull get a one-item list
			// in place of null. This sets Value on the term itself, so it remains after the call.
			if (Field.Name == Data.Mail.MailItem.FieldNames.To)
			{
				if (Value == null &&
					Operator.Type is ComparisonOperatorType.IsNotNull or ComparisonOperatorType.IsNull)
				{
					Value = new List<int> { 2147483646 };
				}
			}
			// The operator builds the server item from this term, so the value set above is what
			// it sees.
			return Operator.GetServerItem(this, formulaContext);
		}

		internal override void BuildLoadOptions(MacroContext formulaContext, ref LoadOptionsParameters loadOptions)
		{ }

		internal override void BuildConfigurationSettings(MacroContext formulaContext, ref References.ConfigurationSettings configurationSettings)
		{ }

		internal override Data.Search.SearchTerm CreateSearchTerm()
		{
			Data.Mail.MailSearchField searchField;
			// Fields from extended data carry their XQuery path, attribute and type, so the server
			// can locate the value inside XML data; only First is set here.
			if (_field.FromExtendedData)
			{
				searchField = new Data.Mail.ExtendedMailSearchField()
				{
					Value = _field.Name,
					IsXmlDataType = this._field.IsXmlDataType,
					XQuery_FieldType = this._field.XQuery_FieldType,
					XQuery_ElementPath = this._field.XQuery_ElementPath,
					XQuery_AttributeName = this._field.XQuery_AttributeName
				};
			}
			else
			{
				searchField = new Data.Mail.MailSearchField()
				{
					Value = this._field.Name,
				};
			}

			return new Data.Search.SearchTerm()
			{
				First = searchField,
			};
		}

		internal override object GetServerTermValue(object value)
		{
			// Only To and From are resolved. With defaultNull set, a matching name string becomes
			// a User for the base conversion. Unmatched names and other values go to the base
			// conversion unchanged.
			if ((Field == MailItemFields.To) || 
				(Field == MailItemFields.From))
			{
				// Пробуем найти пользователя на сервере сразу, чтоб вместо proxy-идентификаторов передавать в Users не int (что лучше, конечно), а string.
				var user = TryFindUser(value, true);
				if (user != null)
					return base.GetServerTermValue(user);
			}

			return base.GetServerTermValue(value);
		}
	}
}
