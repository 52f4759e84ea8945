/*
 * Decides whether a server event handler condition holds for a changed value, or for added and
 * removed child links. The condition's integer operator is checked against ComparisonOperatorType.
 * Null and change tests are answered directly, and list operators go through an XML value list.
 * Every other operator converts the stored string to the parameter's language type with
 * TypeDescriptor before comparing. Conversion, cast and comparison errors are logged and become
 * false instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.ServerEvents
{
	/// <summary>
	/// Предоставляет расширения для классов связанных с серверными событиями
	/// </summary>
	public static class ServerEventHandlerConditionExt
	{
		/// <summary>
		/// Предоставляет метод для проверки свойства объекта в указанном условии серверного события.
		/// </summary>
		/// <param name="condition">Условие обработки.</param>
		/// <param name="info">Информация об объекте.</param>
		/// <param name="paramValue">Значение объекта.</param>
		/// <returns>Результат применения условия обработки к свойству.</returns>
		public static bool IsMatch(this ServerEventHandlerCondition condition, ParameterInfo info, object paramValue)
		{
			// An operator number outside the enum yields false instead of an invalid cast result.
			if (!Enum.IsDefined(typeof(ComparisonOperatorType), condition.Condition))
			{
				return false;
			}

			var compType = (ComparisonOperatorType)condition.Condition;

			// Changed matches whatever the value is, since the raised event itself reports the
			// change.
			if (compType == ComparisonOperatorType.Changed)
			{
				return true;
			}

			if (compType == ComparisonOperatorType.IsNull)
			{
				return paramValue == null;
			}

			if (compType == ComparisonOperatorType.IsNotNull)
			{
				return paramValue != null;
			}

			try
			{
				// valueType drives conversion of the stored string, so a stored "10" against an
				// integer parameter becomes the int 10 before comparison.
				Type valueType = ParameterTypeInfo.GetLanguageType(info.ParameterType);

				if (compType == ComparisonOperatorType.IsOneOf || compType == ComparisonOperatorType.IsNotOneOf)
				{
					return IsMatchCollection(condition.Value, valueType, compType, paramValue);
				}

				// A stored value that cannot be converted makes the condition fail; the converter
				// error is already logged inside TryConvertValue.
				if (!TryConvertValue(condition.Value, valueType, out object value))
				{
					return false;
				}

				switch (compType)
				{
					// Instance Equals means a null paramValue throws here and ends as false
					// through the catch, whereas NotEqual uses static Equals and returns true for
					// null against a non-null value.
					case ComparisonOperatorType.Equal:
						return paramValue.Equals(value);
					case ComparisonOperatorType.NotEqual:
						return !Equals(paramValue, value);
					// These casts expect string parameters; any other runtime type throws
					// InvalidCastException, which the catch turns into false.
					case ComparisonOperatorType.ContainsSubstring:
						return ((string)paramValue).Contains((string)value);
					case ComparisonOperatorType.NotContainSubstring:
						return !((string)paramValue).Contains((string)value);
					case ComparisonOperatorType.StartsWithSubstring:
						return ((string)paramValue).StartsWith((string)value);
					case ComparisonOperatorType.EndsWithSubstring:
						return ((string)paramValue).EndsWith((string)value);
					case ComparisonOperatorType.IsEmptyString:
						return string.IsNullOrEmpty((string)paramValue);
					case ComparisonOperatorType.IsNotEmptyString:
						return !string.IsNullOrEmpty((string)paramValue);
				}

				// Reached by the ordering operators, or by an operator that neither switch
				// handles, which falls through to the final false.
				var comparable = paramValue as IComparable;
				if (comparable == null)
				{
					return false;
				}

				// CompareTo between different runtime types usually throws and ends in the catch,
				// so the converted value must have the same type as paramValue.
				int compareResult = comparable.CompareTo(value);

				switch (compType)
				{
					case ComparisonOperatorType.GreaterThan:
						return compareResult > 0;
					case ComparisonOperatorType.GreaterThanOrEqual:
						return compareResult >= 0;
					case ComparisonOperatorType.LessThan:
						return compareResult < 0;
					case ComparisonOperatorType.LessThanOrEqual:
						return compareResult <= 0;
				}
			}
			catch (Exception e)
			{
				NLogHelper.Log.Error(e);
			}

			return false;
		}

		/// <summary>
		/// Предоставляет метод для проверки дочернего объекта в указанном условии серверного события.
		/// </summary>
		/// <param name="condition">Условие обработки</param>
		/// <param name="addedObjects">Коллекция добавленных объектов.</param>
		/// <param name="removedObjects">Коллекция удалённых объектов.</param>
		/// <returns>Результат применения условия обработки к дочернему объекту.</returns>
		public static bool IsMatch(this ServerEventHandlerCondition condition, IEnumerable<int> addedObjects, List<int> removedObjects)
		{
			// Child-link conditions support only IsNull and IsNotNull; every other operator gives
			// false.
			if (!Enum.IsDefined(typeof(ComparisonOperatorType), condition.Condition))
			{
				return false;
			}

			var compType = (ComparisonOperatorType)condition.Condition;

			switch (compType)
			{
				// IsNull means some link was removed: true when removedObjects holds any positive
				// id, false for a null or empty list or one holding only ids of zero or less.
				case ComparisonOperatorType.IsNull:
					return removedObjects?.Any(o => o > 0) == true;
				case ComparisonOperatorType.IsNotNull:
					return addedObjects?.Any(o => o > 0) == true;
			}

			return false;
		}

		/// <summary>
		/// Предоставляет метод для десериализации коллекции параметров в указанном условии серверного события.
		/// </summary>
		/// <param name="serializedValue">Сериализованное значение.</param>
		/// <param name="valueType">Тип значения.</param>
		/// <returns>Коллекция параметров.</returns>
		public static IEnumerable<object> DeserializeCollection(string serializedValue, Type valueType)
		{
			// Expects a Values root holding Value elements; for example, values 1 and x converted
			// to int yield just [1], because unconvertible items are skipped.
			var values = new List<object>();
			using (var stringReader = new StringReader(serializedValue))
			{
				using (XmlReader reader = XmlReader.Create(stringReader))
				{
					reader.MoveToContent();
					// IsEmptyElement must be read before ReadStartElement moves past the start
					// tag, because a self-closing Values has no end tag to read.
					bool isEmptyElement = reader.IsEmptyElement;
					reader.ReadStartElement("Values");
					if (!isEmptyElement)
					{
						// The loop stops at the first element that is not Value, and
						// ReadEndElement then throws unless the closing Values tag follows;
						// malformed XML also throws to the caller.
						while (reader.IsStartElement("Value"))
						{
							string inputValue = reader.ReadElementContentAsString();
							if (TryConvertValue(inputValue, valueType, out object value))
							{
								values.Add(value);
							}
						}
						reader.ReadEndElement();
					}

					return values;
				}
			}
		}

		private static bool IsMatchCollection(string serializedValue, Type valueType, ComparisonOperatorType comparisonType, object paramValue)
		{
			// An empty list makes IsOneOf false and IsNotOneOf true.
			IEnumerable<object> values = DeserializeCollection(serializedValue, valueType);
			if (comparisonType == ComparisonOperatorType.IsOneOf)
			{
				return values.Any(paramValue.Equals);
			}

			if (comparisonType == ComparisonOperatorType.IsNotOneOf)
			{
				// Static Equals lets a null paramValue be tested against the list without
				// throwing.
				return values.All(x => !Equals(paramValue, x));
			}

			// IsMatch routes only the two list operators here.
			throw new NotSupportedException(comparisonType.EnumToString());
		}

		private static bool TryConvertValue(string inputValue, Type type, out object value)
		{
			try
			{
				// ConvertFromInvariantString ignores the current culture, so a stored "1.5" parses
				// the same way on every server.
				TypeConverter converter = TypeDescriptor.GetConverter(type);
				value = converter.ConvertFromInvariantString(inputValue);
			}
			catch (Exception e)
			{
				value = null;
				NLogHelper.Log.Error(e);
				return false;
			}

			return true;
		}
	}
}
