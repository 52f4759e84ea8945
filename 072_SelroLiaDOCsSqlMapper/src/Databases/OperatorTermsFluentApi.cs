using System;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
    /// <summary>
    /// Устанавливает условия по типу термов в поисковом запросе.
    /// </summary>
    public static class OperatorTermsFluentApi
    {
        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, bool value)
        {
            // The column name is resolved first, then the term is built, and only then is AddTerm
            // called. If GetName or the constructor throws, this call adds no term.
            termBlock.AddTerm(new OperatorTermBool(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            // The same block instance is returned, so chained calls keep appending terms to one
            // condition.
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, bool value) where TEnum : Enum
        {
            // A literal true or false binds to this non-nullable overload. TEnum is inferred from
            // field, and the member is resolved through Database.Naming like the string form.
            termBlock.AddTerm(new OperatorTermBool(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, bool value)
        {
            // Alias comes before field and both are strings, so swapping them still compiles and
            // silently points the condition at a different column.
            termBlock.AddTerm(new OperatorTermBool(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, bool value) where TEnum : Enum
        {
            // The same block goes to both the term constructor and AddTerm, so each term is always
            // created for the block that receives it.
            termBlock.AddTerm(new OperatorTermBool(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, bool value)
        {
            // The raw text skips Database.Naming entirely, so it reaches OperatorTermBool exactly
            // as given and must already be in the form the target database accepts.
            termBlock.AddTerm(new OperatorTermBool(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, bool? value)
        {
            // A bare null for value matches every nullable overload as well as the string and
            // byte[] ones, so the call does not compile; writing (bool?)null selects this
            // OperatorTermNullableBool path.
            termBlock.AddTerm(new OperatorTermNullableBool(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, bool? value) where TEnum : Enum
        {
            // The term type follows the static type of the argument. A bool? variable holding true
            // still builds OperatorTermNullableBool.
            termBlock.AddTerm(new OperatorTermNullableBool(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, bool? value)
        {
            // Alias and field are resolved together in one GetNameWithAlias call; this method
            // applies the alias to this term only.
            termBlock.AddTerm(new OperatorTermNullableBool(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, bool? value) where TEnum : Enum
        {
            // TEnum is inferred from field while alias stays a plain string, so enum-named columns
            // can still be qualified by any alias.
            termBlock.AddTerm(new OperatorTermNullableBool(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, bool? value)
        {
            // A null termBlock is not rejected here. The term is constructed with a null block,
            // and the NullReferenceException only comes when AddTerm is called on it.
            termBlock.AddTerm(new OperatorTermNullableBool(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, byte value)
        {
            // A byte column still needs a byte-typed value here; the literal 200 is int and goes
            // to the int overload unless written as (byte)200.
            termBlock.AddTerm(new OperatorTermByte(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, byte value) where TEnum : Enum
        {
            // Byte arithmetic such as b + 1 yields int, so only an unmodified byte variable or a
            // cast keeps the call on this overload.
            termBlock.AddTerm(new OperatorTermByte(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, byte value)
        {
            // In the named variants a null termBlock fails when Database is read, before any term
            // is built.
            termBlock.AddTerm(new OperatorTermByte(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, byte value) where TEnum : Enum
        {
            // Nothing here looks for an earlier term on the same column; two calls make two
            // AddTerm calls.
            termBlock.AddTerm(new OperatorTermByte(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, byte value)
        {
            // rawField is combined with no alias, so any qualifier has to be written into the text
            // itself.
            termBlock.AddTerm(new OperatorTermByte(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, byte? value)
        {
            // Only a byte?-typed argument lands here; a null needs the cast (byte?)null to pick
            // this overload over the other nullable ones.
            termBlock.AddTerm(new OperatorTermNullableByte(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, byte? value) where TEnum : Enum
        {
            // For a byte? b, the expression b ?? 0 stays byte because the constant 0 converts to
            // byte, so it reaches the non-nullable byte overload, not this one.
            termBlock.AddTerm(new OperatorTermNullableByte(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, byte? value)
        {
            // The term is added whatever value holds, null included; this method does not skip a
            // null comparison.
            termBlock.AddTerm(new OperatorTermNullableByte(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, byte? value) where TEnum : Enum
        {
            // The alias is resolved together with the enum member; neither is checked against the
            // block's tables by this method.
            termBlock.AddTerm(new OperatorTermNullableByte(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, byte? value)
        {
            // The raw text is not passed through Database.Naming, so the naming rules applied to
            // named columns do not apply here.
            termBlock.AddTerm(new OperatorTermNullableByte(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, short value)
        {
            // Arithmetic on shorts yields int in C#. With short a = 2 and b = 3, passing a + b
            // reaches the int overload with 5, not this one.
            termBlock.AddTerm(new OperatorTermShort(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, short value) where TEnum : Enum
        {
            // The literal 7 is int and goes elsewhere. (short)7 or a short variable is needed to
            // build OperatorTermShort.
            termBlock.AddTerm(new OperatorTermShort(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, short value)
        {
            // Name lookup happens before the term exists, so a failing GetNameWithAlias leaves
            // this block without the new term.
            termBlock.AddTerm(new OperatorTermShort(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, short value) where TEnum : Enum
        {
            // Two different enum types can be used against one block; each call resolves its own
            // member through Database.Naming.
            termBlock.AddTerm(new OperatorTermShort(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, short value)
        {
            // A short value against a raw expression still builds OperatorTermShort; the
            // expression text does not change the term type.
            termBlock.AddTerm(new OperatorTermShort(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, short? value)
        {
            // A short? argument binds here even when it holds a value; (short?)null selects it for
            // a null.
            termBlock.AddTerm(new OperatorTermNullableShort(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, short? value) where TEnum : Enum
        {
            // A short? plus a short literal stays short? under lifting only after the int result
            // is cast back; otherwise it becomes int? and goes to the int? overload.
            termBlock.AddTerm(new OperatorTermNullableShort(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, short? value)
        {
            // Swapping alias and field compiles because both are strings; the column is then
            // resolved under the wrong qualifier.
            termBlock.AddTerm(new OperatorTermNullableShort(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, short? value) where TEnum : Enum
        {
            // The enum member is resolved before the term is built, so a member the naming cannot
            // map fails before AddTerm.
            termBlock.AddTerm(new OperatorTermNullableShort(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, short? value)
        {
            // The raw expression is stored as written, with nothing in this method checking that
            // it is non-empty.
            termBlock.AddTerm(new OperatorTermNullableShort(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, int value)
        {
            // An unsuffixed integer literal that fits in int, such as 5 or 200, binds here rather
            // than to the byte, short or long overloads, so the term becomes OperatorTermInt.
            termBlock.AddTerm(new OperatorTermInt(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, int value) where TEnum : Enum
        {
            // A char converts implicitly to int and binds here, so 'A' becomes OperatorTermInt
            // with the value 65.
            termBlock.AddTerm(new OperatorTermInt(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, int value)
        {
            // An enum value cannot be the compared value without a cast to its numeric type, since
            // C# has no implicit conversion from an enum to int.
            termBlock.AddTerm(new OperatorTermInt(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, int value) where TEnum : Enum
        {
            // A qualified enum column with an int value builds OperatorTermInt whatever the
            // column's type in the database.
            termBlock.AddTerm(new OperatorTermInt(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, int value)
        {
            // A raw expression compared with an int literal lands here; the same literal with an L
            // suffix would build OperatorTermLong instead.
            termBlock.AddTerm(new OperatorTermInt(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, int? value)
        {
            // Lifted arithmetic keeps the nullable type, so an int? plus 1 still binds here. x ??
            // 0 is plain int and goes to the non-nullable int overload.
            termBlock.AddTerm(new OperatorTermNullableInt(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, int? value) where TEnum : Enum
        {
            // A conditional such as flag ? 5 : (int?)null has type int? and comes here even when
            // it yields 5.
            termBlock.AddTerm(new OperatorTermNullableInt(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, int? value)
        {
            // An int? argument lands here even with a value; the column type does not take part in
            // choosing the overload.
            termBlock.AddTerm(new OperatorTermNullableInt(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, int? value) where TEnum : Enum
        {
            // The alias is the first argument after the block, ahead of the enum member, matching
            // the string alias overloads.
            termBlock.AddTerm(new OperatorTermNullableInt(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, int? value)
        {
            // A null int? goes into the term as it is; this method does not turn it into a
            // different comparison.
            termBlock.AddTerm(new OperatorTermNullableInt(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, long value)
        {
            // A literal beyond int.MaxValue (2147483647), such as 5000000000, is already long and
            // lands here. An int variable never does; it needs a cast or the L suffix.
            termBlock.AddTerm(new OperatorTermLong(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, long value) where TEnum : Enum
        {
            // Mixing int and long in arithmetic yields long, so n + 1L reaches this overload with
            // the sum.
            termBlock.AddTerm(new OperatorTermLong(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, long value)
        {
            // An int variable passed here picks the int overload instead, since int to int is a
            // better match than int to long.
            termBlock.AddTerm(new OperatorTermLong(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, long value) where TEnum : Enum
        {
            // The enum column and alias resolve in one call; the long value plays no part in
            // naming.
            termBlock.AddTerm(new OperatorTermLong(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, long value)
        {
            // A raw expression compared with a long still builds OperatorTermLong, so the term
            // type rests only on the value's C# type.
            termBlock.AddTerm(new OperatorTermLong(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, long? value)
        {
            // A long? argument binds here even when it holds a value; (long?)null selects it for a
            // null.
            termBlock.AddTerm(new OperatorTermNullableLong(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, long? value) where TEnum : Enum
        {
            // An int? variable goes to the int? overload, not here; a cast to long? is needed for
            // OperatorTermNullableLong.
            termBlock.AddTerm(new OperatorTermNullableLong(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, long? value)
        {
            // The alias is applied through GetNameWithAlias only; the value is not involved in
            // qualifying the column.
            termBlock.AddTerm(new OperatorTermNullableLong(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, long? value) where TEnum : Enum
        {
            // The overload is chosen at compile time from long?, so the same call site always
            // builds the same term type.
            termBlock.AddTerm(new OperatorTermNullableLong(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, long? value)
        {
            // The raw text reaches the term unchanged, null value or not.
            termBlock.AddTerm(new OperatorTermNullableLong(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, float value)
        {
            // The literal 0.1 is double and binds to the double overload; only a float-typed value
            // such as 0.1f builds OperatorTermFloat.
            termBlock.AddTerm(new OperatorTermFloat(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, float value) where TEnum : Enum
        {
            // A float field value stays float here; it is not widened to double by this method.
            termBlock.AddTerm(new OperatorTermFloat(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, float value)
        {
            // The literal 2.5 is double and skips this overload; 2.5f is needed for a float term.
            termBlock.AddTerm(new OperatorTermFloat(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, float value) where TEnum : Enum
        {
            // An int literal converts to float but binds to the int overload first, since int to
            // int is an exact match.
            termBlock.AddTerm(new OperatorTermFloat(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, float value)
        {
            // The raw expression and float value go into OperatorTermFloat together with the block
            // they belong to.
            termBlock.AddTerm(new OperatorTermFloat(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, float? value)
        {
            // A float? argument binds here; (float?)null picks this overload for a null.
            termBlock.AddTerm(new OperatorTermNullableFloat(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, float? value) where TEnum : Enum
        {
            // A float? plus a double yields double?, which moves the call to the double? overload.
            termBlock.AddTerm(new OperatorTermNullableFloat(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, float? value)
        {
            // Alias and field resolve before the term is built, so a naming failure adds nothing.
            termBlock.AddTerm(new OperatorTermNullableFloat(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, float? value) where TEnum : Enum
        {
            // The enum member names the column; the nullable value is passed on unchanged.
            termBlock.AddTerm(new OperatorTermNullableFloat(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, float? value)
        {
            // A raw expression with a float? value still builds OperatorTermNullableFloat, null
            // included.
            termBlock.AddTerm(new OperatorTermNullableFloat(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, double value)
        {
            // Any unsuffixed literal with a decimal point or exponent, such as 2.5 or 1e3, is
            // double and lands here.
            termBlock.AddTerm(new OperatorTermDouble(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, double value) where TEnum : Enum
        {
            // A float variable does not reach this overload, since float to float is an exact
            // match elsewhere.
            termBlock.AddTerm(new OperatorTermDouble(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, double value)
        {
            // Swapping the two string arguments still compiles and resolves a different column
            // name.
            termBlock.AddTerm(new OperatorTermDouble(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, double value) where TEnum : Enum
        {
            // The enum member is resolved through Database.Naming like the string field, with the
            // alias added.
            termBlock.AddTerm(new OperatorTermDouble(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, double value)
        {
            // A raw expression with a double literal builds OperatorTermDouble; the text of the
            // expression is not inspected.
            termBlock.AddTerm(new OperatorTermDouble(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, double? value)
        {
            // A double? argument binds here even with a value; (double?)null is needed for a null.
            termBlock.AddTerm(new OperatorTermNullableDouble(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, double? value) where TEnum : Enum
        {
            // Lifted arithmetic on a double? stays double?, so expressions such as d * 2 keep this
            // overload.
            termBlock.AddTerm(new OperatorTermNullableDouble(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, double? value)
        {
            // The column is qualified only through GetNameWithAlias; the nullable value takes no
            // part in it.
            termBlock.AddTerm(new OperatorTermNullableDouble(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, double? value) where TEnum : Enum
        {
            // A null value still produces an AddTerm call; this method does not drop the
            // condition.
            termBlock.AddTerm(new OperatorTermNullableDouble(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, double? value)
        {
            // The raw text and the double? value are handed on with no conversion.
            termBlock.AddTerm(new OperatorTermNullableDouble(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, decimal value)
        {
            // A value written 5.0 is double, not decimal; only a decimal-typed value such as 5m
            // reaches this overload.
            termBlock.AddTerm(new OperatorTermDecimal(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, decimal value) where TEnum : Enum
        {
            // Mixing decimal with double in arithmetic does not compile in C#, so a decimal value
            // here has stayed decimal throughout.
            termBlock.AddTerm(new OperatorTermDecimal(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, decimal value)
        {
            // An int literal binds to the int overload instead; 10m is needed to build
            // OperatorTermDecimal.
            termBlock.AddTerm(new OperatorTermDecimal(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, decimal value) where TEnum : Enum
        {
            // The enum member and alias resolve in one call, before the decimal value is used.
            termBlock.AddTerm(new OperatorTermDecimal(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, decimal value)
        {
            // A raw expression with a decimal value builds OperatorTermDecimal whatever the
            // expression yields in the database.
            termBlock.AddTerm(new OperatorTermDecimal(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, decimal? value)
        {
            // A decimal? argument lands here; (decimal?)null picks it for a null.
            termBlock.AddTerm(new OperatorTermNullableDecimal(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, decimal? value) where TEnum : Enum
        {
            // decimal? plus decimal stays decimal? under lifting, so the call keeps this overload.
            termBlock.AddTerm(new OperatorTermNullableDecimal(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, decimal? value)
        {
            // Both strings precede oper, so swapped alias and field still compile.
            termBlock.AddTerm(new OperatorTermNullableDecimal(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, decimal? value) where TEnum : Enum
        {
            // TEnum is inferred from the field argument; no explicit type argument is needed.
            termBlock.AddTerm(new OperatorTermNullableDecimal(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, decimal? value)
        {
            // The raw expression and the nullable value go to the term without conversion.
            termBlock.AddTerm(new OperatorTermNullableDecimal(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, string value)
        {
            // A null string is handed to OperatorTermString as it is; this method adds no check of
            // its own for null or empty text.
            termBlock.AddTerm(new OperatorTermString(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, string value) where TEnum : Enum
        {
            // A string value is never parsed into a number or date here, so numeric text still
            // builds OperatorTermString.
            termBlock.AddTerm(new OperatorTermString(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, string value)
        {
            // With four strings in a row counting the value, a swapped alias, field or value still
            // compiles.
            termBlock.AddTerm(new OperatorTermString(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, string value) where TEnum : Enum
        {
            // The enum member is resolved through Database.Naming while the text value passes
            // through untouched.
            termBlock.AddTerm(new OperatorTermString(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, string value)
        {
            // Here rawField and value are both strings, so swapping them compiles and turns the
            // expression into the compared value.
            termBlock.AddTerm(new OperatorTermString(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, DateTime value)
        {
            // The DateTime is passed on with its Kind and time unchanged; this method does no
            // conversion between local and universal time.
            termBlock.AddTerm(new OperatorTermDateTime(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, DateTime value) where TEnum : Enum
        {
            // Whether the caller passes DateTime.Now or DateTime.UtcNow decides the moment
            // compared; this method treats both alike.
            termBlock.AddTerm(new OperatorTermDateTime(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, DateTime value)
        {
            // Alias and field are resolved before the date value is used, and a lookup failure
            // adds nothing.
            termBlock.AddTerm(new OperatorTermDateTime(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, DateTime value) where TEnum : Enum
        {
            // The enum column is qualified by alias; the DateTime goes into the term as given.
            termBlock.AddTerm(new OperatorTermDateTime(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, DateTime value)
        {
            // A raw expression compared with a DateTime builds OperatorTermDateTime whatever the
            // expression's own type.
            termBlock.AddTerm(new OperatorTermDateTime(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, DateTime? value)
        {
            // A DateTime? argument binds here even with a value; (DateTime?)null picks it for a
            // null.
            termBlock.AddTerm(new OperatorTermNullableDateTime(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, DateTime? value) where TEnum : Enum
        {
            // DateTime? plus a TimeSpan stays DateTime? under lifting, so the result keeps this
            // overload.
            termBlock.AddTerm(new OperatorTermNullableDateTime(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, DateTime? value)
        {
            // The column is qualified only by GetNameWithAlias; the nullable date does not affect
            // naming.
            termBlock.AddTerm(new OperatorTermNullableDateTime(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, DateTime? value) where TEnum : Enum
        {
            // A null value still leads to AddTerm; the condition is not dropped by this method.
            termBlock.AddTerm(new OperatorTermNullableDateTime(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, DateTime? value)
        {
            // The raw text and the nullable date reach the term unchanged.
            termBlock.AddTerm(new OperatorTermNullableDateTime(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, Guid value)
        {
            // A Guid held as text binds to the string overload and builds OperatorTermString, so
            // it must be parsed to Guid before the call to reach this path.
            termBlock.AddTerm(new OperatorTermGuid(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, Guid value) where TEnum : Enum
        {
            // The enum member names the column; the Guid is passed on as given.
            termBlock.AddTerm(new OperatorTermGuid(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, Guid value)
        {
            // Swapped alias and field compile, since both are strings.
            termBlock.AddTerm(new OperatorTermGuid(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, Guid value) where TEnum : Enum
        {
            // The alias and enum member resolve in one call before the term is built.
            termBlock.AddTerm(new OperatorTermGuid(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, Guid value)
        {
            // A raw expression with a Guid builds OperatorTermGuid, whatever text the expression
            // holds.
            termBlock.AddTerm(new OperatorTermGuid(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, Guid? value)
        {
            // A Guid? argument binds here; (Guid?)null picks it for a null.
            termBlock.AddTerm(new OperatorTermNullableGuid(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, Guid? value) where TEnum : Enum
        {
            // The term type is fixed at compile time by Guid?, whether or not the value is
            // present.
            termBlock.AddTerm(new OperatorTermNullableGuid(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, Guid? value)
        {
            // The alias applies to this term's column only.
            termBlock.AddTerm(new OperatorTermNullableGuid(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, Guid? value) where TEnum : Enum
        {
            // TEnum is inferred from field; the alias stays a string.
            termBlock.AddTerm(new OperatorTermNullableGuid(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, Guid? value)
        {
            // The raw expression and the nullable Guid go to the term without conversion.
            termBlock.AddTerm(new OperatorTermNullableGuid(termBlock, rawField, oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string field, Oper oper, byte[] value)
        {
            // The array reference is handed straight to the term; this method neither checks it
            // for null nor looks at its length.
            termBlock.AddTerm(new OperatorTermByteArray(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, TEnum field, Oper oper, byte[] value) where TEnum : Enum
        {
            // A null byte[] is accepted by this overload only when typed as byte[]; a bare null is
            // ambiguous across the overloads.
            termBlock.AddTerm(new OperatorTermByteArray(termBlock, termBlock.Database.Naming.GetName(field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueFieldTerm(this TermBlock termBlock, string alias, string field, Oper oper, byte[] value)
        {
            // Alias and field are resolved first; the array takes no part in naming.
            termBlock.AddTerm(new OperatorTermByteArray(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <typeparam name="TEnum">Enum, определяющий имена колонок.</typeparam>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="field">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        /// <param name="alias">Имя сущности или псевдоним.</param>
        public static TermBlock WithValueFieldTerm<TEnum>(this TermBlock termBlock, string alias, TEnum field, Oper oper, byte[] value) where TEnum : Enum
        {
            // The enum member is resolved with the alias before the array is passed on.
            termBlock.AddTerm(new OperatorTermByteArray(termBlock, termBlock.Database.Naming.GetNameWithAlias(alias, field), oper, value));
            return termBlock;
        }

        /// <summary>
        /// <para>Добавляет к запросу часть условия запроса, по которому должны быть отфильтрованы его результаты.</para>
        /// </summary>
        /// <param name="termBlock">Блок <see cref="TermBlock"/>, составляющий условие запроса.</param>
        /// <param name="rawField">Имя поля.</param>
        /// <param name="oper">Оператор условия.</param>
        /// <param name="value">Значение поля.</param>
        public static TermBlock WithValueRawFieldTerm(this TermBlock termBlock, string rawField, Oper oper, byte[] value)
        {
            // The raw text and the array reach OperatorTermByteArray with no conversion.
            termBlock.AddTerm(new OperatorTermByteArray(termBlock, rawField, oper, value));
            return termBlock;
        }
    }
}
