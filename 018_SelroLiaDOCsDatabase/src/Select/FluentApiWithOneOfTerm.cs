using System;
using System.Collections;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.Select
{
    /// <summary>
    /// Every overload follows the same three steps: reject a null query, store the logical operator
    /// on the query's Where block, then add the one-of term. Each one returns the same instance it
    /// was given, typed as T, so chained calls keep the caller's concrete QueryBuilder type instead
    /// of narrowing to the base class.
    /// </summary>
    public static class FluentApiWithOneOfTerm
    {
        /// <summary>
        /// Метод позволяет добавить в текущий SELECT-блок условие, при котором идентификаторы/объекты,
        /// указанные в поле <b>fieldName</b> будут выбраны запросом, если
        /// в коллекции <b>values</b> содержится любой из них. Для условия накладываются следующие ограничения: <br/>
        /// <list type="bullet">
        /// <item><description> Поле сопоставляется одному из параметров типа Guid из связанного раздела. </description></item>
        /// <item><description> Коллекция values содержит идентификаторы или объекты любого раздела. </description></item>
        /// <item><description> Таблица поля и элементов values может быть одинаковой или им может предшествовать
        /// любой JOIN-блок текущего запроса.</description></item>
        /// </list>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="select">Указывает, с каким объектом выполняется операция. Целевой запрос.</param>
        /// <param name="fieldName">Имя поля определяющего атрибут типа Guid в таблице, к которой привязан запрос, и с которым будут выполняться условия.</param>
        /// <param name="values">Значения, которые могут быть у запрашиваемого поля (одно из условий).</param>
        /// <param name="type">Тип данных, что представляет собой набор данных values.</param>
        /// <param name="whereOperator">Логический блок (И-набор), добавляемый к фильтру запроса (по умолчанию And).</param>
        /// <returns>Запрос с модифицированным фильтром.</returns>
        public static T WithOneOfTerm<T>(this T select, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // This check must come first, because the next line dereferences select.Where and
            // would otherwise fail with a NullReferenceException instead of the validator's
            // exception.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // The operator is assigned to the whole Where block rather than passed with the term,
            // so it has to be set before the term is added. Each call overwrites whatever an
            // earlier call in the chain stored there; a chain such as WithOneOfTerm(...,
            // Or).WithOneOfTerm(...) leaves And on the block after the second call, because And is
            // the default.
            select.Where.LogicalOperator = whereOperator;
            // This overload passes the four flags explicitly (false, false, true, false) instead
            // of relying on AddOneOfTerm defaults. The tableName overload of the same shape passes
            // none, so the two untyped-collection overloads may differ in behaviour beyond the
            // table argument. Keep the flag values in step with the int and string overloads,
            // which pass the same leading false, false, true.
            select.Where.AddOneOfTerm(fieldName, values, type, false, false, true, false);

            return select;
        }

        /// <summary>
        /// Метод позволяет добавить в текущий SELECT-блок условие, при котором идентификаторы/объекты,
        /// указанные в поле <b>fieldName</b> указанного раздела <b>tableName</b> будут выбраны запросом, если
        /// в коллекции <b>values</b> содержится любой из них. Для условия накладываются следующие ограничения: <br/>
        /// <list type="bullet">
        /// <item><description> Поле сопоставляется одному из параметров типа Guid из раздела tableName. </description></item>
        /// <item><description> Коллекция values содержит идентификаторы или объекты любого раздела. </description></item>
        /// <item><description> Таблица поля и элементов values может быть одинаковой или им может предшествовать
        /// любой JOIN-блок текущего запроса.</description></item>
        /// </list>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="select">Указывает, с каким объектом выполняется операция. Целевой запрос.</param>
        /// <param name="tableName">Раздел.</param>
        /// <param name="fieldName">Имя поля определяющего атрибут типа Guid в таблице, к которой привязан запрос, и с которым будут выполняться условия.</param>
        /// <param name="values">Значения, которые могут быть у запрашиваемого поля (одно из условий).</param>
        /// <param name="type">Тип данных, что представляет собой набор данных values.</param>
        /// <param name="whereOperator">Логический блок (И-набор), добавляемый к фильтру запроса (по умолчанию And).</param>
        /// <returns>Запрос с модифицированным фильтром.</returns>
        public static T WithOneOfTerm<T>(this T select, string tableName, string fieldName, IEnumerable values, ParameterTypeId type, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // Same null guard as above; it protects the select.Where access below.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Set before the term is added, for the same reason as in the first overload.
            select.Where.LogicalOperator = whereOperator;
            // Unlike the field-only overload, no flags are passed here, so AddOneOfTerm's own
            // defaults apply to this table-qualified term.
            select.Where.AddOneOfTerm(tableName, fieldName, values, type);

            return select;
        }

        /// <summary>
        /// Метод позволяет добавить в текущий SELECT-блок условие, при котором идентификаторы/объекты,
        /// указанные в поле <b>ParameterInfo</b> будут выбраны запросом, если
        /// в коллекции <b>values</b> содержится любой из них. Для условия накладываются следующие ограничения: <br/>
        /// <list type="bullet">
        /// <item><description> Поле сопоставляется одному из параметров типа Guid из связанного раздела. </description></item>
        /// <item><description> Коллекция values содержит идентификаторы или объекты любого раздела. </description></item>
        /// <item><description> Таблица поля и элементов values может быть одинаковой или им может предшествовать
        /// любой JOIN-блок текущего запроса.</description></item>
        /// </list>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="select">Указывает, с каким объектом выполняется операция. Целевой запрос.</param>
        /// <param name="field">Информация о параметре.</param>
        /// <param name="values">Значения, которые могут быть у запрашиваемого поля (одно из условий).</param>
        /// <param name="whereOperator">Логический блок (И-набор), добавляемый к фильтру запроса (по умолчанию And).</param>
        /// <returns>Запрос с модифицированным фильтром.</returns>
        public static T WithOneOfTerm<T>(this T select, ParameterInfo field, IEnumerable values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // Same null guard; field and values are forwarded without being checked here.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // The operator goes onto the shared Where block first, replacing any operator set by
            // an earlier call in the chain.
            select.Where.LogicalOperator = whereOperator;
            // The field type comes from the ParameterInfo itself, so unlike the untyped
            // IEnumerable overload no ParameterTypeId is supplied.
            select.Where.AddOneOfTerm(field, values);

            return select;
        }

        /// <summary>
        /// Метод позволяет добавить в текущий SELECT-блок условие, при котором идентификаторы/объекты,
        /// указанные в поле <b>fieldName</b> будут выбраны запросом, если
        /// в коллекции <b>values</b> содержится любой из них. Для условия накладываются следующие ограничения: <br/>
        /// <list type="bullet">
        /// <item><description> Поле сопоставляется одному из параметров типа Guid из связанного раздела. </description></item>
        /// <item><description> Коллекция values содержит идентификаторы или объекты любого раздела. </description></item>
        /// <item><description> Таблица поля и элементов values может быть одинаковой или им может предшествовать
        /// любой JOIN-блок текущего запроса.</description></item>
        /// </list>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="select">Указывает, с каким объектом выполняется операция. Целевой запрос.</param>
        /// <param name="fieldName">Имя поля определяющего атрибут типа Guid в таблице, к которой привязан запрос, и с которым будут выполняться условия.</param>
        /// <param name="values">Значения, которые могут быть у запрашиваемого поля (одно из условий).</param>
        /// <param name="whereOperator">Логический блок (И-набор), добавляемый к фильтру запроса (по умолчанию And).</param>
        /// <returns>Запрос с модифицированным фильтром.</returns>
        public static T WithOneOfTerm<T>(this T select, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Order matters: the operator is stored before the term is appended.
            select.Where.LogicalOperator = whereOperator;
            // The explicit false, false, true flags match the untyped and string overloads.
            // Changing them here alone would make an int collection filter differently from the
            // same field filtered by strings.
            select.Where.AddOneOfTerm(fieldName, values, false, false, true);

            return select;
        }

        /// <summary>
        /// Метод позволяет добавить в текущий SELECT-блок условие, при котором идентификаторы/объекты,
        /// указанные в поле <b>fieldName</b> будут выбраны запросом, если
        /// в коллекции <b>values</b> содержится любой из них. Для условия накладываются следующие ограничения: <br/>
        /// <list type="bullet">
        /// <item><description> Поле сопоставляется одному из параметров типа Guid из связанного раздела. </description></item>
        /// <item><description> Коллекция values содержит идентификаторы или объекты любого раздела. </description></item>
        /// <item><description> Таблица поля и элементов values может быть одинаковой или им может предшествовать
        /// любой JOIN-блок текущего запроса.</description></item>
        /// </list>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="select">Указывает, с каким объектом выполняется операция. Целевой запрос.</param>
        /// <param name="fieldName">Имя поля определяющего атрибут типа Guid в таблице, к которой привязан запрос, и с которым будут выполняться условия.</param>
        /// <param name="values">Значения, которые могут быть у запрашиваемого поля (одно из условий).</param>
        /// <param name="whereOperator">Логический блок (И-набор), добавляемый к фильтру запроса (по умолчанию And).</param>
        /// <returns>Запрос с модифицированным фильтром.</returns>
        public static T WithOneOfTerm<T>(this T select, string fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored on the Where block before the term, like every other overload.
            select.Where.LogicalOperator = whereOperator;
            // Keep these flags identical to the int overload just above; the two are meant to
            // differ only in element type.
            select.Where.AddOneOfTerm(fieldName, values, false, false, true);

            return select;
        }

        /// <summary>
        /// Метод позволяет добавить в текущий SELECT-блок условие, при котором идентификаторы/объекты,
        /// указанные в поле <b>fieldName</b> будут выбраны запросом, если
        /// в коллекции <b>values</b> содержится любой из них. Для условия накладываются следующие ограничения: <br/>
        /// <list type="bullet">
        /// <item><description> Поле сопоставляется одному из параметров типа Guid из связанного раздела. </description></item>
        /// <item><description> Коллекция values содержит идентификаторы или объекты любого раздела. </description></item>
        /// <item><description> Таблица поля и элементов values может быть одинаковой или им может предшествовать
        /// любой JOIN-блок текущего запроса.</description></item>
        /// </list>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TEnum">Тип параметра. Одно из полей T</typeparam>
        /// <param name="select">Указывает, с каким объектом выполняется операция. Целевой запрос.</param>
        /// <param name="fieldName">Имя поля определяющего атрибут типа Guid в таблице, к которой привязан запрос, и с которым будут выполняться условия.</param>
        /// <param name="values">Значения, которые могут быть у запрашиваемого поля (одно из условий).</param>
        /// <param name="whereOperator">Логический блок (И-набор), добавляемый к фильтру запроса (по умолчанию And).</param>
        /// <returns>Запрос с модифицированным фильтром.</returns>
        public static T WithOneOfTerm<T, TEnum>(this T select, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, as in the other overloads.
            select.Where.LogicalOperator = whereOperator;
            // The enum member names the field, so renaming an enum member changes the field the
            // filter targets. No flags are passed, so AddOneOfTerm defaults apply, unlike the
            // string-named int overload.
            select.Where.AddOneOfTerm(fieldName, values);

            return select;
        }

        /// <summary>
        /// Метод позволяет добавить в текущий SELECT-блок условие, при котором идентификаторы/объекты,
        /// указанные в поле <b>fieldName</b> указанного раздела <b>tableName</b> будут выбраны запросом, если
        /// в коллекции <b>values</b> содержится любой из них. Для условия накладываются следующие ограничения: <br/>
        /// <list type="bullet">
        /// <item><description> Поле сопоставляется одному из параметров типа Guid из раздела tableName. </description></item>
        /// <item><description> Коллекция values содержит идентификаторы или объекты любого раздела. </description></item>
        /// <item><description> Таблица поля и элементов values может быть одинаковой или им может предшествовать
        /// любой JOIN-блок текущего запроса.</description></item>
        /// </list>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="select">Указывает, с каким объектом выполняется операция. Целевой запрос.</param>
        /// <param name="tableName">Раздел.</param>
        /// <param name="fieldName">Имя поля определяющего атрибут типа Guid в таблице, к которой привязан запрос, и с которым будут выполняться условия.</param>
        /// <param name="values">Значения, которые могут быть у запрашиваемого поля (одно из условий).</param>
        /// <param name="whereOperator">Логический блок (И-набор), добавляемый к фильтру запроса (по умолчанию And).</param>
        /// <returns>Запрос с модифицированным фильтром.</returns>
        public static T WithOneOfTerm<T>(this T select, string tableName, string fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term; it replaces any operator set earlier in the chain.
            select.Where.LogicalOperator = whereOperator;
            // A table-qualified int term with default flags, matching the untyped table overload.
            select.Where.AddOneOfTerm(tableName, fieldName, values);

            return select;
        }

        /// <summary>
        /// Combines a table name with an enum-named field, for int values; otherwise it follows the
        /// same three steps as the overloads above.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, values);

            return select;
        }

        /// <summary>
        /// Identifies the table by a ParameterGroup instead of a name string, for int values.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(table, fieldName, values);

            return select;
        }

        /// <summary>
        /// Takes two ParameterGroup arguments, link and table, and forwards them in that order;
        /// swapping them changes the term that is built.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, ParameterGroup link, ParameterGroup table, TEnum fieldName, IEnumerable<int> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            // Argument order must stay link, then table, then field.
            select.Where.AddOneOfTerm(link, table, fieldName, values);

            return select;
        }

        /// <summary>
        /// Метод позволяет добавить в текущий SELECT-блок условие, при котором идентификаторы/объекты,
        /// указанные в поле <b>fieldName</b> будут выбраны запросом, если
        /// в коллекции <b>values</b> содержится любой из них. Для условия накладываются следующие ограничения: <br/>
        /// <list type="bullet">
        /// <item><description> Поле сопоставляется одному из параметров типа Guid из связанного раздела. </description></item>
        /// <item><description> Коллекция values содержит идентификаторы или объекты любого раздела. </description></item>
        /// <item><description> Таблица поля и элементов values может быть одинаковой или им может предшествовать
        /// любой JOIN-блок текущего запроса.</description></item>
        /// </list>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="select">Указывает, с каким объектом выполняется операция. Целевой запрос.</param>
        /// <param name="fieldName">Имя поля определяющего атрибут типа Guid в таблице, к которой привязан запрос, и с которым будут выполняться условия.</param>
        /// <param name="values">Значения, которые могут быть у запрашиваемого поля (одно из условий).</param>
        /// <param name="whereOperator">Логический блок (И-набор), добавляемый к фильтру запроса (по умолчанию And).</param>
        /// <returns>Запрос с модифицированным фильтром.</returns>
        public static T WithOneOfTerm<T>(this T select, string fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            // The Guid overload passes no flags, unlike the int and string overloads that take a
            // string field name.
            select.Where.AddOneOfTerm(fieldName, values);

            return select;
        }

        /// <summary>
        /// Guid values with an enum-named field.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values);

            return select;
        }

        /// <summary>
        /// Guid values with a table name and an enum-named field.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, IEnumerable<Guid> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, values);

            return select;
        }

        /// <summary>
        /// String values with an enum-named field. No flags are passed here, whereas the
        /// string-named string overload passes three.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, values);

            return select;
        }

        /// <summary>
        /// String values with a table name and an enum-named field.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, IEnumerable<string> values, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, values);

            return select;
        }

        /// <summary>
        /// The allowed values come from a nested query instead of an in-memory collection. The
        /// subquery is handed over as is and is not checked for null here.
        /// </summary>
        public static T WithOneOfTerm<T>(this T select, string fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
        {
            // Same null guard; only the outer query is validated.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            // Only this string-named subquery overload passes an explicit false; the enum-named
            // ones rely on the default.
            select.Where.AddOneOfTerm(fieldName, subselect);

            return select;
        }

        /// <summary>
        /// Subquery form with an enum-named field.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(fieldName, subselect);

            return select;
        }

        /// <summary>
        /// Subquery form with a table name and an enum-named field.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, string tableName, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(tableName, fieldName, subselect);

            return select;
        }

        /// <summary>
        /// Subquery form with the table given as a ParameterGroup.
        /// </summary>
        public static T WithOneOfTerm<T, TEnum>(this T select, ParameterGroup table, TEnum fieldName, Query subselect, LogicalOperatorType whereOperator = LogicalOperatorType.And)
            where T : QueryBuilder
            where TEnum : Enum
        {
            // Same null guard as the other overloads.
            FluentApiArgsValidator.ThrowsIfSelectIsNull(select);

            // Stored before the term, like the others.
            select.Where.LogicalOperator = whereOperator;
            select.Where.AddOneOfTerm(table, fieldName, subselect);

            return select;
        }
    }
}
