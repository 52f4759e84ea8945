using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select.Fields
{
	/// <summary>
	/// Fluent API расширения для оболочек SQL-выражений для создания case как bool.
	/// </summary>
	public static class FluentApiFieldConditions
	{
		/// <summary>
		/// Добавляет в конструируемый <see cref="CaseField"/> условие формата case when value.
		/// </summary>
		/// <param name="caseField">Целевой строитель <see cref="CaseField"/>.</param>
		/// <param name="whenValue">Содержимое условия.</param>
		/// <param name="escapeWhenValue">Указывает, нужно ли преобразовывать значения специальных символов к
		/// их экранированным eqvivalent.</param>
		/// <returns>Построитель условий <see cref="FieldWhenValueCondition"/>-Fluent.</returns>
		/// <exception cref="ArgumentNullException">caseField</exception>
		public static FieldWhenValueCondition When(this CaseField caseField, object whenValue, bool escapeWhenValue = true)
		{
			if (caseField == null)
				throw new ArgumentNullException(nameof(caseField));
			// The THEN value starts as null and is meant to be set by Then or ThenField on the
			// returned condition.
			var condition = new FieldWhenValueCondition(caseField, whenValue, null, escapeWhenValue);
			caseField.WhenConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// Добавляет в конструируемый <see cref="CaseField"/> условие формата case when value Is <see cref="DatabaseValuesManager.NullValueString"/>.
		/// </summary>
		/// <param name="caseField">Целевой строитель <see cref="CaseField"/>.</param>
		/// <param name="whenValue">Содержимое условия.</param>
		/// <returns>Построитель условий <see cref="FieldWhenValueCondition"/>-Fluent.</returns>
		/// <exception cref="ArgumentNullException">caseField</exception>
		public static FieldWhenValueCondition WhenIsNull(this CaseField caseField, object whenValue)
		{
			if (caseField == null)
				throw new ArgumentNullException(nameof(caseField));
			// whenValue is turned into a string right away, so a null whenValue throws
			// NullReferenceException, not ArgumentNullException.
			var term = new Term(whenValue.ToString(), OperationType.Like, caseField.Query.Database.ValuesManager.NullValueString);
			// The term is passed unescaped, so it is written through its own text form.
			var condition = new FieldWhenValueCondition(caseField, term, null, false);
			caseField.WhenConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// Добавляет в конструируемый <see cref="CaseField"/> условие формата case when value Is Not <see cref="DatabaseValuesManager.NullValueString"/>.
		/// </summary>
		/// <param name="caseField">Целевой строитель <see cref="CaseField"/>.</param>
		/// <param name="whenValue">Содержимое условия.</param>
		/// <returns>Построитель условий <see cref="FieldWhenValueCondition"/>-Fluent.</returns>
		/// <exception cref="ArgumentNullException">caseField</exception>
		public static FieldWhenValueCondition WhenIsNotNull(this CaseField caseField, object whenValue)
		{
			if (caseField == null)
				throw new ArgumentNullException(nameof(caseField));
			// Same as WhenIsNull but uses NotLike. A null whenValue likewise throws
			// NullReferenceException.
			var term = new Term(whenValue.ToString(), OperationType.NotLike, caseField.Query.Database.ValuesManager.NullValueString);
			var condition = new FieldWhenValueCondition(caseField, term, null, false);
			caseField.WhenConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// Добавляет в конструируемый <see cref="CaseField"/> условие формата case when с блоком условий.
		/// </summary>
		/// <param name="caseField">Целевой строитель <see cref="CaseField"/>.</param>
		/// <param name="whenConditions">Содержимое условия.</param>
		/// <returns>Построитель условий <see cref="FieldWhenCondition"/>-Fluent.</returns>
		/// <exception cref="ArgumentNullException">caseField</exception>
		public static FieldWhenCondition WhenConditions(this CaseField caseField, TermBlock whenConditions)
		{
			if (caseField == null)
				throw new ArgumentNullException(nameof(caseField));
			if (whenConditions == null)
				throw new ArgumentNullException(nameof(whenConditions));
			// The condition block goes in unchanged. The THEN value is null until Then is called.
			var condition = new FieldWhenCondition(caseField, whenConditions, null);
			caseField.WhenConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// Добавляет в конструируемый <see cref="CaseField"/> условие формата case when field operator value.
		/// </summary>
		/// <param name="caseField">Целевой строитель <see cref="CaseField"/>.</param>
		/// <param name="fieldName">Имя поля условия в запросе. Должно быть квалифицированным - с именем таблицы.</param>
		/// <param name="logicalOperator">Логическая операция для условия фильтра. Например: <see cref="OperationType.Equal"/> ('='), <see cref="OperationType.NotLike"/> ('NOT LIKE')</param>
		/// <param name="whenValue">Условие</param>
		/// <returns>Построитель условий <see cref="FieldWhenCondition"/>-Fluent.</returns>
		/// <exception cref="ArgumentNullException">caseField</exception>
		public static FieldWhenCondition WhenField(this CaseField caseField, string fieldName, string logicalOperator, object whenValue)
		{
			// An empty table name makes query.Field return the field unqualified, so fieldName
			// should already carry its table.
			return WhenField(caseField, string.Empty, fieldName, logicalOperator, whenValue);
		}

		/// <summary>
		/// Добавляет в конструируемый <see cref="CaseField"/> условие формата case when field operator value.
		/// </summary>
		/// <param name="caseField">Целевой строитель <see cref="CaseField"/>.</param>
		/// <param name="tableName">Имя таблицы.</param>
		/// <param name="fieldName">Имя поля условия из таблицы <paramref name="tableName"/>.</param>
		/// <param name="logicalOperator">Логическая операция для условия фильтра. Например: <see cref="OperationType.Equal"/> ('='), <see cref="OperationType.NotLike"/> ('NOT LIKE')</param>
		/// <param name="whenValue">Условие</param>
		/// <returns>Построитель условий <see cref="FieldWhenCondition"/>-Fluent.</returns>
		/// <exception cref="ArgumentNullException">caseField</exception>
		public static FieldWhenCondition WhenField(this CaseField caseField, string tableName, string fieldName, string logicalOperator, object whenValue)
		{
			if (caseField == null)
				throw new ArgumentNullException(nameof(caseField));
			var query = caseField.Query;
			// Each call makes its own block with the "case_" prefix, holding a single term: field,
			// operator, value.
			var termBlock = new TermBlock(query, "%%AutoTermBlock%%", "case_");
			termBlock.AddTerm(query.Field(tableName, fieldName), logicalOperator, whenValue);

			var condition = new FieldWhenCondition(caseField, termBlock, null);
			caseField.WhenConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// Задает в конструируемом <see cref="FieldCondition"/>, относящемся к <see cref="CaseField"/>, выражение, возвращаемое при выполнении заданных <see cref="FieldCondition"/> условий.
		/// </summary>
		/// <param name="whenCondition">Целевой строитель слоя <see cref="FieldCondition"/>.</param>
		/// <param name="thenValue">Выражение, которое нужно возвращать поле <see cref="CaseField"/>, если условия <see cref="FieldCondition"/> выполняется. Может быть любым: именем поля, константой, строкой.</param>
		/// <param name="escapeThenValue">Указывает, нужно ли преобразовывать значения специальных символов к
		/// их экранированным eqvivalent.</param>
		/// <returns>Построитель динамического поля <see cref="CaseField"/>-Fluent.</returns>
		/// <exception cref="InvalidOperationException">Выбрасывается в случае, если в <see cref="FieldCondition"/> owner's не является <see cref="CaseField"/></exception>
		public static CaseField Then(this FieldCondition whenCondition, object thenValue, bool escapeThenValue = true)
		{
			// Then can be called on any condition, but only one owned by a CaseField can return
			// the fluent builder. Other owners throw.
			if (whenCondition == null)
				throw new ArgumentNullException(nameof(whenCondition));
			if (!(whenCondition.Owner is CaseField))
				throw new InvalidOperationException($"{nameof(whenCondition)}.{whenCondition.Owner} must be of {nameof(CaseField)} type instead of {whenCondition.Owner.GetType().Name}");
			// Replaces any THEN value set before. With escaping on, the value is escaped as a
			// literal.
			whenCondition.SetResultValue(thenValue, escapeThenValue);
			return (CaseField)whenCondition.Owner;
		}

		/// <summary>
		/// Задает в конструируемом <see cref="FieldCondition"/>, относящемся к <see cref="CaseField"/>, выражение, возвращаемое при выполнении заданных <see cref="FieldCondition"/> условий.
		/// </summary>
		/// <param name="whenCondition">Целевой строитель слоя <see cref="FieldCondition"/>.</param>
		/// <param name="thenFieldName">Имя поля выражение, которое нужно возвращать поле <see cref="CaseField"/>, если условия <see cref="FieldCondition"/> выполняется. Может быть любым: именем поля, константой, строкой.</param>
		/// <returns>Построитель динамического поля <see cref="CaseField"/>-Fluent.</returns>
		/// <exception cref="InvalidOperationException">Выбрасывается в случае, если в <see cref="FieldCondition"/> owner's не является <see cref="CaseField"/></exception>
		/// <exception cref="ArgumentNullException">
		/// whenCondition
		/// or
		/// thenFieldName
		/// </exception>
		public static CaseField ThenField(this FieldCondition whenCondition, string thenFieldName)
		{
			if (whenCondition == null)
				throw new ArgumentNullException(nameof(whenCondition));
			// An empty field name is rejected with ArgumentNullException as well.
			if (string.IsNullOrEmpty(thenFieldName)) throw new ArgumentNullException(nameof(thenFieldName));
			if (!(whenCondition.Owner is CaseField))
				throw new InvalidOperationException($"{nameof(whenCondition)}.{whenCondition.Owner} must be of {nameof(CaseField)} type instead of {whenCondition.Owner.GetType().Name}");
			// Written unescaped so the text is treated as a field name or expression, not a string
			// literal.
			whenCondition.SetResultValue(thenFieldName, escapeResultValue: false);
			return (CaseField)whenCondition.Owner;
		}

		/// <summary>
		/// Задает в конструируемом <see cref="CaseField"/> выражение, возвращаемое в случае, если ни одно из условий <see cref="CaseField.WhenConditions"/> не выполнилось.
		/// </summary>
		/// <param name="caseField">Целевой строитель слоя <see cref="CaseField"/>.</param>
		/// <param name="elseValue">Выражение, которое необходимо возвращать полем <see cref="CaseField"/>, в случае, если ни одно из условий <see cref="FieldCondition"/> не выполнилось. Может быть любым: именем поля, константой, строкой.</param>
		/// <param name="escapeElseValue">Указывает, нужно ли преобразовывать значения специальных символов к
		/// их экранированным eqvivalent.</param>
		/// <returns>Построитель динамического поля <see cref="CaseField"/>-Fluent.</returns>
		/// <exception cref="ArgumentNullException">caseField</exception>
		public static CaseField Else(this CaseField caseField, object elseValue, bool escapeElseValue = true)
		{
			if (caseField == null)
				throw new ArgumentNullException(nameof(caseField));
			// Replaces any ELSE set before. Only one ELSE is kept per case field.
			caseField.ElseCondition = new FieldElseCondition(caseField, elseValue, escapeElseValue);
			return caseField;
		}

		/// <summary>
		/// Задает в конструируемом <see cref="CaseField"/> выражение, возвращаемое в случае, если ни одно из условий <see cref="CaseField.WhenConditions"/> не выполнилось.
		/// </summary>
		/// <param name="caseField">Целевой строитель слоя <see cref="CaseField"/>.</param>
		/// <param name="elseFieldName">Имя поля, которое необходимо возвращать полем <see cref="CaseField"/>, в случае, если ни одно из условий <see cref="FieldCondition"/> не выполнилось. Может быть любым: именем поля, константой, строкой.</param>
		/// <returns>Построитель динамического поля <see cref="CaseField"/>-Fluent.</returns>
		/// <exception cref="ArgumentNullException">
		/// caseField
		/// or
		/// elseFieldName
		/// </exception>
		public static CaseField ElseField(this CaseField caseField, string elseFieldName)
		{
			if (caseField == null)
				throw new ArgumentNullException(nameof(caseField));
			if (string.IsNullOrEmpty(elseFieldName)) throw new ArgumentNullException(nameof(elseFieldName));
			// Unescaped, so the name is written into the SQL as a column reference.
			caseField.ElseCondition = new FieldElseCondition(caseField, elseFieldName, escapeElseValue: false);
			return caseField;
		}
	}
}
