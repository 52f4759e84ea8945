using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	/// <summary>
	/// Элемент отбора "Опция".
	/// </summary>
	public class OptionTerm : Term
	{
		/// <summary>
		/// Список операторов сравнения, применимых для элемента отбора "Опция".
		/// </summary>
		public static readonly List<ComparisonOperator> ComparisonOperators = new List<ComparisonOperator>()
		{
			ComparisonOperator.Equal,
			ComparisonOperator.NotEqual,
			ComparisonOperator.IsOneOf,
			ComparisonOperator.IsNotOneOf,
		};

		/// <summary>
		/// Holds either one value object or a list of them, depending on the operator. ReadXml
		/// stores a list as List&lt;ReferenceObject&gt;.
		/// </summary>
		private object _value;

		/// <summary>
		/// Создает новый экземпляр класса <see cref="OptionTerm"/>.
		/// </summary>
		public OptionTerm() : base()
		{
		}

		/// <summary>
		/// Создает новый экземпляр класса <see cref="OptionTerm"/>.
		/// </summary>
		/// <param name="owner"></param>
		public OptionTerm(TermGroup owner) : base(owner)
		{
		}

		/// <summary>
		/// Создает новый экземпляр класса <see cref="OptionTerm" /> на основе существующего объекта.
		/// </summary>
		/// <param name="source">Существующий объекта.</param>
		/// <param name="owner">Объект, которому будет принадлежать элемент.</param>
		protected OptionTerm(OptionTerm source, TermGroup owner) : base(source, owner)
		{
			// Both the option and the value are assigned by reference, so the clone points at the
			// same reference objects as the source.
			Option = source.Option;
			_value = source._value;
		}

		#region Свойства
		/// <summary>
		/// Получение объекта соединения по вложенности.
		/// </summary>
		public ServerConnection Connection { get; private set; }

		/// <summary>
		/// Возвращает объект, в котором определен текущий <see cref="OptionTerm"/>.
		/// </summary>
		public OptionsFilter Filter => Owner.Filter as OptionsFilter;

		/// <summary>
		/// Получает или устанавливает опцию из справочника опций.
		/// </summary>
		public ProductOptionsReferenceObject Option { get; set; }

		/// <summary>
		/// Возвращает имя элемента опции.
		/// </summary>
		public override string ParameterName => Option?.ToString();
		#endregion

		#region Методы
		/// <summary>
		/// Создает копию данного <see cref="OptionTerm" />.
		/// </summary>
		/// <returns>Копию данного <see cref="OptionTerm" />.</returns>
		public override TermGroupItem Clone(TermGroup owner)
		{
			return new OptionTerm(this, owner);
		}

		/// <summary>
		/// Проверяет выбранные значения опций: <paramref name="obj"/> — значение опции или значения комплектации.
		/// Сравниваются только значения опции элемента; Equal и IsOneOf требуют, чтобы одно из них было значением элемента,
		/// NotEqual и IsNotOneOf — чтобы ни одно не было.
		/// </summary>
		protected override bool MatchCore(object obj, MacroContext formulaContext = null)
		{
			if(!IsValid(formulaContext, false))
				return false;

			IEnumerable<ReferenceObject> chosenValues = obj is IEnumerable<ReferenceObject> list ? list : new[] { obj as ReferenceObject };
			IEnumerable<ReferenceObject> termValues = Value is IEnumerable values ? values.OfType<ReferenceObject>() : new[] { Value as ReferenceObject };

			bool found = chosenValues.OfType<ProductOptionValuesReferenceObject>()
				.Where(v => v.Option == Option)
				.Any(v => termValues.Contains(v));

			return Operator == ComparisonOperator.Equal || Operator == ComparisonOperator.IsOneOf ? found : !found;
		}

		/// <summary>
		/// Проверка параметра элемента.
		/// </summary>
		protected override bool ValidateParameter()
		{
			return Option != null;
		}

		/// <summary>
		/// Возвращает текущее значение текущего элемента отбора.
		/// </summary>
		/// <returns>Значение текущего элемента отбора.</returns>
		protected override object GetValue()
		{
			return _value;
		}

		/// <summary>
		/// Устанавливает значение текущего элемента отбора.
		/// </summary>
		/// <param name="value">Новое значение текущего элемента отбора.</param>
		protected override void SetValue(object value)
		{
			_value = value;
		}

		/// <summary>
		/// Проверяет значение на соответствие оператору.
		/// </summary>
		/// <returns>True, если объект соответствует выбранному оператору.</returns>
		protected override bool IsValid(MacroContext formulaContext, bool throwOnError)
		{
			// A null value always fails, whatever the operator. With throwOnError the caller gets
			// the message instead of false.
			if(Value == null)
			{
				if(!throwOnError)
					return false;
				else
					throw new InvalidOperationException(Strings.Messages.EmptyOptionTermsError);
			}

			// A value list must hold at least one item and no null items before the base checks
			// run.
			if(Value is IEnumerable<object> valueList)
			{
				if(!valueList.Any())
				{
					if(!throwOnError)
						return false;
					else
						throw new InvalidOperationException(Strings.Messages.EmptyValueListError);
				}

				if(valueList.Any(o => o == null))
				{
					if(!throwOnError)
						return false;
					else
						throw new InvalidOperationException(Strings.Messages.EmptyAnyListElementError);
				}
			}

			return base.IsValid(formulaContext, throwOnError);
		}

		/// <summary>
		/// Чтение свойств текущего объекта из указанной XML-вершины.
		/// </summary>
		/// <param name="reader">Читатель XML - определяет текущую позицию в XML-файле.</param>
		protected override void ReadXml(XmlReader reader)
		{
			base.ReadXml(reader);
			// The connection must be taken from the reader before DeserializeOption and
			// DeserializeOptionValue, because both look objects up through it.
			Connection = reader.GetConnection();

			// An attribute that is missing or not a Guid leaves Option null, and ValidateParameter
			// then rejects the term.
			Option = DeserializeOption(reader.GetAttribute("Option"));
			
			// A single value lives in an attribute, so it has to be read before ReadStartElement
			// moves the reader past the start tag.
			if(Operator != null && !Operator.RequireValueList && Operator.SupportsSecondOperand)
				_value = DeserializeOptionValue(reader.GetAttribute("Value"));

			// Captured before ReadStartElement, because after it the reader no longer stands on
			// this element.
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();

			// An empty element has no closing tag, so returning here keeps ReadEndElement from
			// consuming the parent's end tag.
			if(isEmpty)
				return;

			if(Operator == null)
				return;

			// List values are child Value elements inside a Values element. An unparsable Guid
			// adds a null entry rather than being skipped.
			if(Operator.RequireValueList && reader.IsStartElement("Values"))
			{
				reader.ReadStartElement("Values");
				List<ReferenceObject> options = new List<ReferenceObject>();

				while(reader.IsStartElement("Value"))
					options.Add(DeserializeOptionValue(reader.ReadElementContentAsString()));

				reader.ReadEndElement();
				_value = options;
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Запись свойств текущего объекта в XML-документ.
		/// </summary>
		/// <param name="writer">Объект, предназначенный для записи XML-представления текущего объекта.</param>
		protected override void WriteXml(XmlWriter writer)
		{
			base.WriteXml(writer);

			// Without an option nothing past the base attributes is written, so a value on its own
			// is never saved.
			if(Option == null)
				return;

			writer.WriteAttributeString("Option", SerializeObject(Option));

			var value = GetValue();

			// Operators without a second operand and null values write no Value attribute or
			// element.
			if(Operator == null || !Operator.SupportsSecondOperand || value == null)
				return;

			// This layout matches ReadXml: lists become nested Value elements and single values
			// become an attribute.
			if(Operator.RequireValueList)
			{
				if(value is IEnumerable list)
				{
					writer.WriteStartElement("Values");

					foreach(object item in list)
						writer.WriteElementString("Value", SerializeObject(item));

					writer.WriteEndElement();
				}
			}
			else
				writer.WriteAttributeString("Value", SerializeObject(value));
		}

		/// <summary>
		/// Only reference objects are written, as their Guid. Anything else becomes an empty
		/// string, which reads back as null.
		/// </summary>
		private string SerializeObject(object value)
		{
			if(value is ReferenceObject referenceObject)
				return referenceObject.Guid.ToString();
			return string.Empty;
		}

		private ProductOptionsReferenceObject DeserializeOption(string value)
		{
			if(Guid.TryParse(value, out Guid guid))
				return Connection.References.ProductOptions.Find(guid);
			return null;
		}

		private ProductOptionValuesReferenceObject DeserializeOptionValue(string value)
		{
			if(Guid.TryParse(value, out Guid guid))
				return new ProductOptionValuesReference(Connection).Find(guid);
			return null;
		}
		#endregion
	}
}
