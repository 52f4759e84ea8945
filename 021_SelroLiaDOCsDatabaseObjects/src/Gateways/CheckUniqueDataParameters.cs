using System;
using System.Collections.Generic;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using Index = SelroLia.DOCs.Data.Index;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Класс, инкапсулирующий данные, необходимые для проверки уникальности по набору полей.
    /// </summary>
    internal sealed class CheckUniqueDataParameter
    {
        #region Создание экземпляра класса

        /// <summary>
        /// Создает экземпляр класса.
        /// </summary>
        /// <param name="parameterId">Идентификатор <see cref="ParameterInfo">параметра</see>, значение которого нужно учитывать
        /// при проверке уникальности.</param>
        /// <param name="parameterType">Тип значения, которое будет учитываться при проверке уникальности.</param>
        /// <param name="nullable">Признак того, что данные в колонке могут содержать значение <c>NULL</c>.</param>
        /// <param name="originalFieldName">Имя колонки, значение которой будет учитываться при проверке уникальности.</param>
        /// <param name="fieldName">Уникальное название поля запроса, значению которого соответствует данный параметр.</param>
        /// <param name="queryFieldName">Полное имя поля, для которого требуется выполнить проверку уникальности.</param>
        /// <param name="isNormalized">Колонка нормализована.</param>
        public CheckUniqueDataParameter(int parameterId, ParameterTypeId parameterType, bool nullable, String originalFieldName, String fieldName, String queryFieldName, Boolean isNormalized)
        {
            // This constructor leaves Parameter null. IsUseNormalization and IsUseStringComparison
            // then return false, so such a value is compared by plain equality or an IS NULL term.
            ParameterId = parameterId;
            ParameterType = parameterType;
            Nullable = nullable;
            OriginalFieldName = originalFieldName;
            FieldName = fieldName;
            QueryFieldName = queryFieldName;
            IsNormalized = isNormalized;
        }

        /// <summary>
        /// Создает экземпляр класса.
        /// </summary>
        /// <param name="parameter">Параметр, по которому проверяется уникальность.</param>
        /// <param name="fieldName">Уникальное название поля запроса, значению которого соответствует данный параметр.</param>
        /// <param name="queryFieldName">Полное имя поля, для которого требуется выполнить проверку уникальности.</param>
        /// <param name="isNormalized">Указывает, является ли индекс нормализованным.</param>
        public CheckUniqueDataParameter(ParameterInfo parameter, String fieldName, String queryFieldName, Boolean isNormalized) :
            this(parameter.Key.Id, parameter.ParameterType, parameter.Nullable, parameter.FieldName, fieldName, queryFieldName, isNormalized)
        {
            // Only this constructor sets Parameter, which is what enables normalized or string
            // comparison later.
            Parameter = parameter;
        }

        #endregion Создание экземпляра класса

        #region Аргументы класса

        /// <summary>
        /// Возвращает параметр, по которому проверяется уникальность.
        /// </summary>
        public ParameterInfo Parameter { get; }

        /// <summary>
        /// Возвращает идентификатор параметра, значение которого должно учитываться при проверке уникальности.
        /// </summary>
        public int ParameterId { get; }

        /// <summary>
        /// Возвращает тип данных параметра, значение которого должно учитываться при проверке уникальности.
        /// </summary>
        public ParameterTypeId ParameterType { get; }

        /// <summary>
        /// Возвращает имя колонки, значение которой должно учитываться при проверке уникальности.
        /// </summary>
        public String OriginalFieldName { get; }

        /// <summary>
        /// Возвращает имя поля запроса, которое соответствует данному параметру.
        /// </summary>
        public String FieldName { get; }

        /// <summary>
        /// Возвращает полное имя поля, для которого требуется выполнить проверку уникальности.
        /// </summary>
        public String QueryFieldName { get; }

        /// <summary>
        /// Возвращает признак того, что данные в колонке могут содержать значение <c>NULL</c>.
        /// </summary>
        public bool Nullable { get; }
        
        /// <summary>
        /// Колонка нормализована.
        /// </summary>
        public Boolean IsNormalized { get; }

        /// <summary>
        /// Функция получения значения ограничивающего параметра из строки запроса
        /// </summary>
        public System.Func<Query, ReferenceDataObject, EscapedValue> GetValueFunc { get; set; }
        
        /// <summary>
        /// Функция проверки, что значение ограничивающего параметра пустое
        /// </summary>
        public System.Func<Query, ReferenceDataObject, bool> ValueIsNullOrEmptyFunc { get; set; }
        
        /// <summary>
        /// Функция проверки, что значение ограничивающего параметра равно NULL
        /// </summary>
        public System.Func<Query, ReferenceDataObject, bool> ValueIsNullFunc { get; set; }
        
        /// <summary>
        /// Функция получения данные текстового сложного параметра
        /// </summary>
        public System.Func<Query, ReferenceDataObject, String> GetClobValueFunc { get; set; }
        #endregion Аргументы класса

        #region Методы

        /// <summary>
        /// Возвращает строковое представление для текущего объекта.
        /// </summary>
        /// <returns>Строковое представление текущего объекта.</returns>
        public override String ToString()
        {
            // The query field name, already passed through the database naming rules, identifies
            // the parameter in messages.
            return FieldName;
        }

        #endregion Методы
    }

    /// <summary>
    /// Базовый класс для сохранения данных таблицы для проверки уникальности.
    /// </summary>
    internal abstract class CheckUniqueDataParameters
    {
        /// <summary>
        /// The capacity is sized from the index parameter count. Add can still append more than
        /// that.
        /// </summary>
        protected List<CheckUniqueDataParameter> Parameters { get; }

        /// <summary>
        /// Создает экземпляр класса <see cref="CheckUniqueDataParameters"/>.
        /// </summary>
        /// <param name="database">Подключение к БД.</param>
        /// <param name="group">Группа, для которой выполняется проверка.</param>
        /// <param name="index">Индекс, по которому проверяется уникальность.</param>
        /// <param name="data">Данные для проверки уникальности.</param>
        protected CheckUniqueDataParameters(DatabaseGateway database, ParameterGroup group, Index index, Object data)
        {
            Database = database;
            Group = group;
            Index = index;
            // The parameter list starts empty. Subclasses fill it through Add, one entry per field
            // that takes part in the check.
            Parameters = new List<CheckUniqueDataParameter>(index.Parameters.Count);
            Data = data;
        }

        /// <summary>
        /// Возвращает реализацию <see cref="CheckUniqueDataParameters"/>.
        /// </summary>
        /// <param name="database">Подключение к БД.</param>
        /// <param name="group">Группа, для которой выполняется проверка.</param>
        /// <param name="index">Индекс, по которому проверяется уникальность.</param>
        /// <param name="data">Данные для проверки уникальности.</param>
        /// <param name="isTable">Признак, проверяется уникальность<see langword="true"/> - по таблице данных, <see langword="false"/> - по запросу.</param>
        public static CheckUniqueDataParameters Create(DatabaseGateway database, ParameterGroup group, Index index, Object data, bool isTable)
        {
            // False selects the query-based check and true the table-based check. There is no
            // third variant.
            if (!isTable)
            {
                return new CheckUniqueQueryParameters(database, group, index, data);
            }
            return new CheckUniqueTableParameters(database, group, index, data);
        }

        /// <summary>
        /// Возвращает подключение к БД.
        /// </summary>
        public DatabaseGateway Database { get; }

        /// <summary>
        /// Возвращает группу, для которой проверяется уникальность.
        /// </summary>
        public ParameterGroup Group { get; }

        /// <summary>
        /// Возвращает индекс, по которому проверяется уникальность.
        /// </summary>
        public Index Index { get; }

        /// <summary>
        /// Добавляет параметр в коллекцию.
        /// </summary>
        /// <param name="parameterId">Идентификатор параметра.</param>
        /// <param name="parameterType">Тип параметра.</param>
        /// <param name="nullable">Есть ли NULL-значения.</param>
        /// <param name="originalFieldName">Колонка для проверки уникальности.</param>
        /// <param name="fieldName">Имя поля запроса.</param>
        /// <param name="queryFieldName">Выражение для проверки уникальности.</param>
        /// <param name="isNormalized">Указывает, является ли индекс нормализованным.</param>
        public CheckUniqueDataParameter Add(int parameterId, ParameterTypeId parameterType, bool nullable, String originalFieldName, String fieldName, String queryFieldName, bool isNormalized)
        {
            // The field name is converted by the database naming rules before it is stored, so
            // FieldName matches the alias that appears in the generated SQL.
            fieldName = Database.Naming.GetFieldName(fieldName);
            var parameter = new CheckUniqueDataParameter(parameterId, parameterType, nullable, originalFieldName, fieldName, queryFieldName, isNormalized);
            Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Добавляет параметр в коллекцию.
        /// </summary>
        /// <param name="parameter">Параметр, значение которого необходимо учитывать при проверке уникальности.</param>
        /// <param name="fieldName">Имя поля запроса.</param>
        /// <param name="queryFieldName">Выражение для проверки уникальности.</param>
        /// <param name="isNormalized">Указывает, является ли индекс нормализованным.</param>
        public CheckUniqueDataParameter Add(ParameterInfo parameter, String fieldName, String queryFieldName, bool isNormalized)
        {
            // This applies the same naming conversion as the other overload, so both paths store
            // comparable names.
            fieldName = Database.Naming.GetFieldName(fieldName);
            var param = new CheckUniqueDataParameter(parameter, fieldName, queryFieldName, isNormalized);
            Parameters.Add(param);
            return param;
        }

        /// <summary>
        /// Проверяет уникальность.
        /// </summary>
        /// <param name="query">Запрос сущностей workspace.</param>
        /// <param name="checkUniqueQuery">Запрос для проверки уникальности.</param>
        /// <returns>Список ошибок.</returns>
        public abstract List<UniqueIndexCheckError> Execute(SelectQueryBuilder query, SelectQueryBuilder checkUniqueQuery);

        /// <summary>
        /// Подготавливает имя поля для проверки уникальности.
        /// </summary>
        /// <param name="reference">Группа объекта.</param>
        /// <param name="alias">Псевдоним таблицы.</param>
        /// <returns>Имя поля для проверки уникальности.</returns>
        public abstract String PrepareFieldAlias(ParameterGroup reference, String alias);

        /// <summary>
        /// Подготавливает запрос для проверки уникальности.
        /// </summary>
        /// <param name="commonQuery">Команда с запросом.</param>
        /// <param name="termQuery">Запрос с условиями запроса.</param>
        /// <returns>Запрос для проверки уникальности.</returns>
        public abstract SelectQueryBuilder PrepareCheckQuery(SelectQueryBuilder commonQuery, SelectQueryBuilder termQuery);

        /// <summary>
        /// Прочитать индексы ключа.
        /// </summary>
        /// <param name="query">Запрос.</param>
        /// <param name="reader">Промежуточное чтение запроса.</param>
        protected abstract int[] ReadKeyOrdinals(SelectQueryBuilder query, DbDataReader reader);

        /// <summary>
        /// Прочитать ключ.
        /// </summary>
        /// <param name="reader">Данные.</param>
        /// <param name="keyOrdinals">Индексы ключа.</param>
        protected abstract GuidKey ReadKey(DbDataReader reader, int[] keyOrdinals);

        /// <summary>
        /// Данные для проверки уникальности.
        /// </summary>
        protected Object Data { get; }

        /// <summary>
        /// Добавляет ошибку в список.
        /// </summary>
        /// <param name="result">Список результатов.</param>
        /// <param name="key">Ключ.</param>
        /// <param name="objectId">Идентификатор объекта.</param>
        /// <param name="objectGuid">Глобальный идентификатор.</param>
        /// <param name="deleted">Удален объект.</param>
        /// <param name="addedClientViewId"><see cref="ClientViewData.Id"/> клиента, у которого добавлен объект.</param>
        /// <param name="isExistingInBatch">Является ли выявленная при проверке на уникальность ошибка дублирующимся значением в уже исполняемой пачке уникальности.</param>
        protected void AddError(List<UniqueIndexCheckError> result, GuidKey key, int objectId, Guid objectGuid, int deleted = 0, Int32 addedClientViewId = 0, Boolean isExistingInBatch = false)
        {
            // The group and index ids come from this instance, so every error it records refers to
            // the index being checked.
            var data = new UniqueIndexCheckError(key, Group.Key.Id, Index.Key.Id, objectId, objectGuid, deleted, addedClientViewId, isExistingInBatch);

            result.Add(data);
        }

        /// <summary>
        /// Прочитать данные.
        /// </summary>
        /// <param name="result">Список результатов.</param>
        /// <param name="query">Запрос.</param>
        protected void ReadErrors(List<UniqueIndexCheckError> result, SelectQueryBuilder query)
        {
            // The result set must contain the columns s_Version, s_ClientViewID, s_ObjectID,
            // s_Guid and s_Deleted. GetOrdinal throws if any of them is missing.
            using (DbDataReader reader = query.ExecuteReader())
            {
                int[] keyOrdinals = ReadKeyOrdinals(query, reader);

                int versionOrdinal = reader.GetOrdinal("s_Version");
                int clientViewIdOrdinal = reader.GetOrdinal("s_ClientViewID");
                int objectIdOrdinal = reader.GetOrdinal("s_ObjectID");
                int guidOrdinal = reader.GetOrdinal("s_Guid");
                int deletedOrdinal = reader.GetOrdinal("s_Deleted");

                // Rows are grouped by the key Guid. The first row seen for a key is kept as that
                // key's error.
                Dictionary<Guid, UniqueIndexCheckError> guidsInErrors = new Dictionary<Guid, UniqueIndexCheckError>();

                while (reader.Read())
                {
                    GuidKey key = ReadKey(reader, keyOrdinals);
                    int objectId = reader.GetInt32(objectIdOrdinal);
                    Guid objectGuid = reader.GetGuid(guidOrdinal);
                    int deleted = reader.GetInt32(deletedOrdinal);
                    Int32 addedClientViewId = ReadAddedClientViewId(reader, versionOrdinal, clientViewIdOrdinal);

                    var data = new UniqueIndexCheckError(key, Group.Key.Id, Index.Key.Id, objectId, objectGuid, deleted, addedClientViewId, false);

                    if (!guidsInErrors.TryGetValue(key.Guid, out UniqueIndexCheckError currentError)) //dictionary был создан для того, чтобы добавлять ошибку для объектов в batch
                    {
                        guidsInErrors.Add(key.Guid, data);
                    }
                    else if (objectGuid != currentError.ObjectGuid)
                    {
                        currentError.IsExistingInBatch = data.IsExistingInBatch = true;
                        result.Add(data);
                    }
                }

                // The first-seen errors are appended last. For example, rows (K1, A), (K1, B),
                // (K2, C) produce [B, A, C], with A and B flagged as existing in the batch.
                result.AddRange(guidsInErrors.Values);
            }
        }

        /// <summary>
        /// Добавляет условие проверки параметра.
        /// </summary>
        /// <typeparam name="T">Тип параметра.</typeparam>
        /// <param name="parameter">Параметр, для которого необходимо добавить условие.</param>
        /// <param name="terms">Коллекция условий.</param>
        /// <param name="checkUniqueDataParametersContext">Контекст проверки уникальности.</param>
        protected void AddParameterTerm<T>(CheckUniqueDataParameter parameter, TermBlock terms, CheckUniqueDataParameters.CheckUniqueDataParametersContext<T> checkUniqueDataParametersContext) where T : class
        {
            // The search value and the field name are derived from the same rules, such as upper
            // and trim for non-normalized strings, so both sides of the comparison are transformed
            // alike.
            T searchValue = checkUniqueDataParametersContext.GetSearchValue();
            String parameterFieldName = checkUniqueDataParametersContext.GetParameterFieldName();

            String operation = OperationType.Equal.GetOperation();
            SelroLia.DOCs.DatabaseObjects.Gateways.Readers.CommonQueriesBuilder.TryAddDefaultValueTerm(terms, searchValue, checkUniqueDataParametersContext.StringSearchValue, (QueryBuilder)terms.Query, parameter.ParameterType, parameter.Parameter, parameterFieldName, operation, out TermBlock valueTerm, false, checkUniqueDataParametersContext.IsPacket);
            // When no default-value term was created, the comparison is added directly to the
            // caller's term block.
            if (valueTerm == null)
            {
                valueTerm = terms;
            }
            // Normalization takes precedence over string comparison, which takes precedence over
            // plain equality or a null check.
            if (IsUseNormalization(parameter.Parameter))
            {
                valueTerm.AddNormalizedValueStringComparison(parameterFieldName, operation, checkUniqueDataParametersContext.StringValue, true);
            }
            //Проверка условия на равенство, для String значений, за исключением CLOB полей Oracle
            else if(IsUseStringComparison(parameter.Parameter, Database))
            {
                valueTerm.AddStringComparison(parameterFieldName, operation, checkUniqueDataParametersContext.StringValue, true);
            }
            else
            {
                // Only this branch can emit an IS NULL term. The normalized and string branches
                // always compare against StringValue.
                if (checkUniqueDataParametersContext.ValueIsNullFunc?.Invoke(parameter) == true)
                {
                    valueTerm.AddTerm(parameterFieldName, OperationType.Is, Database.ValuesManager.NullValueString);
                }
                else
                {
                    valueTerm.AddTerm(parameterFieldName, operation, searchValue);
                }
            }
        }

        private static bool IsUseNormalization(ParameterInfo parameter)
        {
            if (parameter == null)
            {
                return false;
            }
            // Normalization requires both the CanBeNormalized flag and a non-empty normalized
            // column name.
            if (parameter.CanBeNormalized && !String.IsNullOrEmpty(parameter.NormalizedFieldName))
            {
                return true;
            }

            return false;
        }

        private static bool IsUseStringComparison(ParameterInfo parameter, DatabaseGateway databaseGateway)
        {
            if (parameter == null)
            {
                return false;
            }
            if (!ParameterTypeInfo.IsString(parameter.ParameterType))
            {
                return false;
            }
            // When the server already compares strings case-insensitively, plain equality is used
            // instead.
            if (databaseGateway.Features.IsSupported_CaseInsensitiveStrings)
            {
                return false;
            }
            // Oracle CLOB columns fall through to plain equality rather than string comparison.
            if (databaseGateway.DatabaseServer == DatabaseServerType.Oracle && parameter.IsClob())
            {
                return false;
            }
            return true;
        }

        private static int ReadAddedClientViewId(DbDataReader reader, Int32 versionOrdinal, Int32 clientViewIdOrdinal)
        {
            // The client view id is reported only for rows whose s_Version equals 1. All other
            // versions report 0.
            if (reader.GetInt32(versionOrdinal) != 1)
            {
                return 0;
            }

            return reader.GetInt32(clientViewIdOrdinal);
        }

        /// <summary>
        /// Контекст проверки уникальности.
        /// </summary>
        protected abstract class CheckUniqueDataParametersContext<T> where T : class
        {
            /// <summary>
            /// Создает экземпляр класса <see cref="CheckUniqueDataParametersContext{T}"/>.
            /// </summary>
            protected CheckUniqueDataParametersContext(DatabaseGateway database, CheckUniqueDataParameter checkUniqueDataParameter, T value, System.Func<CheckUniqueDataParameter, bool> valueIsNullOrEmptyFunc, System.Func<CheckUniqueDataParameter, bool> valueIsNullFunc)
            {
                Database = database;
                CheckUniqueDataParameter = checkUniqueDataParameter;
                Value = value;
                ValueIsNullOrEmptyFunc = valueIsNullOrEmptyFunc;
                ValueIsNullFunc = valueIsNullFunc;
                // IsOracle and SystemFunctions are computed from the connection once, when the
                // context is created.
                IsOracle = Database.DatabaseServer == DatabaseServerType.Oracle;
                SystemFunctions = Database.SystemFunctions;
            }

            private CheckUniqueDataParameter CheckUniqueDataParameter { get; }
            protected DatabaseGateway Database { get; }

            /// <summary>
            /// Возможно ли заполнение пакета.
            /// </summary>
            public abstract bool IsPacket { get; }

            /// <summary>
            /// Возвращает делегат(функция) приведения пустой строки к NULL.
            /// </summary>
            public abstract Func<T> EscapedEmptyStringIfNullFunc { get; }

            /// <summary>
            /// Строковое значение для сравнения.
            /// </summary>
            public abstract string StringValue { get; }

            /// <summary>
            /// Строковое значение для поиска.
            /// </summary>
            public abstract string StringSearchValue { get; }

            protected T Value { get; }
            public System.Func<CheckUniqueDataParameter, bool> ValueIsNullOrEmptyFunc { get; }
            public System.Func<CheckUniqueDataParameter, bool> ValueIsNullFunc { get; }
            protected bool IsOracle { get; }
            protected SystemFunctions SystemFunctions { get; }

            /// <summary>
            /// Получить параметр поиска.
            /// </summary>
            public T GetSearchValue()
            {
                T searchValue = Value;
                // The value is normalized only for real parameters (ParameterId > 0) of string
                // type on a non-normalized index. GetParameterFieldName applies the matching
                // transform to the column.
                if (CheckUniqueDataParameter.ParameterId > 0 && ParameterTypeInfo.IsString(CheckUniqueDataParameter.ParameterType) && !CheckUniqueDataParameter.IsNormalized)
                {
                    searchValue = GetNormalizedValue(searchValue);
                }
                // For date-time parameters, or for any parameter on Oracle, an empty or null value
                // outside packet mode becomes the escaped empty-string value. If that delegate is
                // null, the value becomes null.
                if (ParameterTypeInfo.IsDateTime(CheckUniqueDataParameter.ParameterType) || IsOracle)
                {
                    if (!IsPacket && ValueIsNullOrEmptyFunc?.Invoke(CheckUniqueDataParameter) == true)
                    {
                        searchValue = EscapedEmptyStringIfNullFunc?.Invoke();
                    }
                }
                return searchValue;
            }

            /// <summary>
            /// Получить имя поля параметра.
            /// </summary>
            public string GetParameterFieldName()
            {
                var parameterFieldName = CheckUniqueDataParameter.QueryFieldName;
                if (CheckUniqueDataParameter.ParameterId > 0 && ParameterTypeInfo.IsString(CheckUniqueDataParameter.ParameterType) && !CheckUniqueDataParameter.IsNormalized)
                {
                    // The column is wrapped as upper(trim(field)) to match the value normalized in
                    // GetSearchValue. Changing one side without the other breaks duplicate
                    // detection.
                    String upperTrimParameterFieldName = SystemFunctions.Upper(SystemFunctions.Trim(parameterFieldName));
                    parameterFieldName = GetParameterFieldName(upperTrimParameterFieldName);
                }

                return parameterFieldName;
            }

            protected abstract string GetParameterFieldName(string normalizedParameter);

            protected abstract T GetNormalizedValue(T searchValue);
        }
    }
}
