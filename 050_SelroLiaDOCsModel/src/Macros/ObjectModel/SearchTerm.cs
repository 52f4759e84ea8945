using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Internal.Search;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using Filter = SelroLia.DOCs.Model.Search.Filter;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	/// <summary>
	/// Условие поиска
	/// </summary>
	[Serializable]
	public class SearchTerm
	{
		#region Fields

		private string _parameter;
		private string _operator;
		private string _value;

		#endregion

		#region Constructors

		/// <summary>
		/// Конструктор, используемый при сериализации
		/// </summary>
		protected SearchTerm()
		{
		}

		/// <summary>
		/// Создание экземпляра объекта условия поиска
		/// </summary>
		/// <param name="parameter">Параметр</param>
		/// <param name="operator">Оператор</param>
		/// <param name="value">Значение</param>
		public SearchTerm(string parameter, string @operator, object value)
		{
			// Both checks come before Initialize, which calls Trim on these two arguments.
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));
			if (@operator == null)
				throw new ArgumentNullException(nameof(@operator));
			// A null value is allowed and is stored as a null Value.
			Initialize(parameter, @operator, value);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Инициализация экземпляра объекта
		/// </summary>
		/// <param name="parameter">Параметр</param>
		/// <param name="operator">Оператор</param>
		/// <param name="value">Значение</param>
		protected void Initialize(string parameter, string @operator, object value)
		{
			// Parameter and operator are stored trimmed, so " = " compares equal to "=" when the
			// filter is built.
			_parameter = parameter.Trim();
			_operator = @operator.Trim();
			// Strings are IEnumerable of char, so they are excluded here; otherwise "abc" would
			// become "a, b, c".
			if (!(value is string) && value is IEnumerable)
			{
				var list = ObjectHelper.CastToEnumerable(value).ToList();
				// An empty collection is stored as an empty string.
				value = string.Join(", ", list);
			}
			// For example, the list {1, 2} is stored as "1, 2".
			_value = value?.ToString();
		}

		#endregion

		/// <summary>
		/// Преобразует объект <see cref="SearchTerm"/> в <see cref="Filter"/>
		/// </summary>
		/// <param name="reference">Метаинформация</param>
		public Filter ToFilter(ReferenceInfo reference)
		{
			return new Filter(reference)
			{
				Terms =
				{
					ToReferenceObjectTerm(reference)
				}
			};
		}

		/// <summary>
		/// Преобразует объект <see cref="SearchTerm"/> в <see cref="ReferenceObjectTerm"/>
		/// </summary>
		/// <param name="reference">Метаинформация</param>
		internal ReferenceObjectTerm ToReferenceObjectTerm(ReferenceInfo reference)
		{
			var referenceObjectTerm = new ReferenceObjectTerm
			{
				Path = ReferencePath.Parse(_parameter, reference.Description)
			};

			// The operator text is matched against each known operator's ToString, ignoring case.
			// The first match wins; if none matches, Operator keeps its default.
			foreach (ComparisonOperatorType team in EnumHelper<ComparisonOperatorType>.AllValues)
			{
				ComparisonOperator comparisonOperator = ComparisonOperator.GetOperator(team);
				if (string.Compare(comparisonOperator.ToString(), _operator, true) != 0)
					continue;

				referenceObjectTerm.Operator = comparisonOperator;
				break;
			}

			// Operators that take no second operand never parse _value, so the value is ignored
			// for them.
			if (referenceObjectTerm.Operator.SupportsSecondOperand)
			{
				object value = FilterParser.ParseValueCore(referenceObjectTerm, _value, null);
				// Validation runs before Value is assigned, so the term is never given a value
				// that has not been checked first.
				referenceObjectTerm.Path.CurrentItem.IsValidTermValue(value, referenceObjectTerm, true);
				referenceObjectTerm.Value = value;
			}
			return referenceObjectTerm;
		}

		/// <summary>
		/// Разбор строки
		/// </summary>
		/// <param name="value">Значение</param>
		public static IEnumerable<SearchTerm> Parse(string value)
		{
			// Null or whitespace input gives an empty sequence rather than null.
			if (string.IsNullOrWhiteSpace(value))
				return Array.Empty<SearchTerm>();
			// Terms are joined by the literal text "] И [", so "[A] = 'x'] И [B] > 5" splits into
			// "[A] = 'x'" and "B] > 5". The leftover brackets are trimmed later in ParseValue.
			var parts = value.Split(new[]
			{
				@"] И ["
			}, StringSplitOptions.None);
			var list = new List<SearchTerm>(parts.Length);
			// Split always returns at least one element, so the else branch is never reached.
			if (parts.Length > 0)
				list.AddRange(parts.Select(ParseValue));
			else
				list.Add(ParseValue(value));
			List<SearchTerm> searchTerm = new List<SearchTerm>();
			// Parts that ParseValue could not read come back as null and are dropped without any
			// error.
			var selectMany = list.Where(t => t != null);
			searchTerm.AddRange(selectMany);
			return searchTerm;
		}

		private static SearchTerm ParseValue(string value)
		{
			// The text is split on single spaces, so a value that contains a space gives more than
			// three parts and the term is discarded.
			var parts = value.Split(' ');
			// Two parts mean a term with no value, for example "[A] IsEmpty".
			if (parts.Length == 2)
				return new SearchTerm(parts[0].Trim('[', ']'), parts[1], null);
			if (parts.Length == 3)
				return new SearchTerm(parts[0].Trim('[', ']'), parts[1], parts[2].Trim('\'', '[', ']'));
			return null;
		}

		/// <summary>
		/// Параметр, по значению которого выполняется фильтрация
		/// </summary>
		public string Parameter => _parameter;

		/// <summary>
		/// Оператор, определяющий способ сравнивания значения параметра или значения свойства и задаваемого в условии
		/// значения
		/// </summary>
		public string Operator => _operator;

		/// <summary>
		/// Значение, по которому выполняется фильтрация
		/// </summary>
		public string Value => _value;

		/// <summary>
		/// Возвращает строковое представление объекта.
		/// </summary>
		public override string ToString()
		{
			// Trimming removes the trailing space when the value is null or empty.
			return (_parameter + " " + _operator + " " + _value).Trim(' ');
		}
	}
}
