using System;
using System.Runtime.CompilerServices;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    ///    Тип, предоставляющий возможность получить имя объекта БД по его имени в объектной модели,
    ///    по перечислению и по отображаемому имени
    /// </summary>
    public abstract class DatabaseEntityNameCreator : IDatabaseGatewayRequired, IUniqueNaming
    {
        /// <summary>
        /// Null until it is set through the constructor or the property. Every naming method throws
        /// InvalidOperationException while it is null.
        /// </summary>
        private DatabaseGateway _database;
        /// <summary>
        /// Starts at 1, and Interlocked.Increment returns the value after incrementing, so the
        /// first generated id is 2.
        /// </summary>
        private long _uniqueNumber = 1;

        #region Конструкторы

        protected DatabaseEntityNameCreator()
        {
        }

        protected DatabaseEntityNameCreator(DatabaseGateway database) : this()
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        #endregion

        /// <summary>
        ///    Источник, предоставляющий доступ к СУБД
        /// </summary>
        public virtual DatabaseGateway Database
        {
            get => _database;
            // Assigning the same instance does nothing. For a different instance,
            // OnDatabaseChanging runs while the old value is still stored, so overrides can read
            // both.
            set
            {
                if (ReferenceEquals(_database, value))
                    return;

                OnDatabaseChanging(value, _database);

                _database = value;
            }
        }

        /// <summary>
        /// With no database, SqlServer is reported. Unlike the naming methods, this does not throw.
        /// </summary>
        public virtual DatabaseServerType DatabaseServer => Database?.DatabaseServer ?? DatabaseServerType.SqlServer;

        /// <summary>
        /// Null when no database is attached.
        /// </summary>
        public virtual Version DatabaseServerVersion => Database?.ServerVersion;

        /// <summary>
        /// Unlike DatabaseServer, this throws when no database is attached.
        /// </summary>
        public SystemFunctions SysFunc
        {
            get
            {
                ThrowIfDatabaseIsNull();
                return Database.SystemFunctions;
            }
        }

        public virtual void OnDatabaseChanging(DatabaseGateway database, DatabaseGateway prevDatabase) { }

        /// <summary>
        ///    Возвращает имя поля объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field(string fieldName)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(fieldName);
        }

        /// <summary>
        ///    Возвращает имя поля объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field<TEnum>(TEnum fieldName) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(fieldName);
        }

        /// <summary>
        ///    Возвращает имя поля объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="field">Параметр запроса</param>
        public virtual string Field(ParameterInfo field)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(field.FieldName);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Имя таблицы/представления объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field(string tableName, string fieldName)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(tableName, fieldName);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field<TEnum>(string tableName, TEnum fieldName) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(tableName, fieldName.EnumToString());
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Имя таблицы/представления объекта базы данных</param>
        /// <param name="field">Параметр запроса</param>
        /// <param name="extendedParameteresValuesSet"></param>
        public virtual string Field(string tableName, ParameterInfo field, int extendedParameteresValuesSet = 0)
        {
            // Default set index is 0.
            ThrowIfDatabaseIsNull();
            if (field is ExtendedParameterInfo extendedParameter)
            {
                var extendedValuesTableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(extendedParameter.TableName, extendedParameteresValuesSet);
                return Database.Naming.GetFieldName(extendedValuesTableName, field.FieldName);
            }
            else
            {
                return Database.Naming.GetFieldName(tableName, field.FieldName);
            }
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field<TEnum>(TEnum tableName, string fieldName) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(tableName.EnumToString(), fieldName);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field<TEnum1, TEnum2>(TEnum1 tableName, TEnum2 fieldName)
            where TEnum1 : struct, IComparable, IFormattable, IConvertible
            where TEnum2 : struct, IComparable, IFormattable, IConvertible
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(tableName as Enum, fieldName as Enum);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field(ParameterGroup table, string fieldName)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(table), fieldName);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field<TEnum>(ParameterGroup table, TEnum fieldName) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(table), fieldName.EnumToString());
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="field">Параметр запроса</param>
        /// <param name="extendedParameteresValuesSet"></param>
        public virtual string Field(ParameterGroup table, ParameterInfo field, int extendedParameteresValuesSet = 0)
        {
            // Same split as the string overload, except that non-extended fields are qualified by
            // Alias(table).
            ThrowIfDatabaseIsNull();
            if (field is ExtendedParameterInfo extendedParameter)
            {
                var extendedValuesTableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(extendedParameter.TableName, extendedParameteresValuesSet);
                return Database.Naming.GetFieldName(extendedValuesTableName, field.FieldName);
            }
            else
            {
                return Database.Naming.GetFieldName(Alias(table), field.FieldName);
            }
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Имя таблицы/представления объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Field(string tableName, string fieldName, string alias)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(tableName, fieldName, alias);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="tableName">Имя таблицы/представления объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Field<TEnum>(string tableName, TEnum fieldName, string alias) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(tableName, fieldName.EnumToString(), alias);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Field<TEnum>(ParameterGroup table, TEnum fieldName, string alias) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(table), fieldName.EnumToString(), alias);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Field<TEnum>(TEnum tableName, string fieldName, string alias) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(tableName.EnumToString(), fieldName, alias);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Field<TEnum1, TEnum2>(TEnum1 tableName, TEnum2 fieldName, string alias)
            where TEnum1 : struct, IComparable, IFormattable, IConvertible
            where TEnum2 : struct, IComparable, IFormattable, IConvertible
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(tableName as Enum, fieldName as Enum, alias);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="link">Таблица/представление объекта модели, левая в соединении</param>
        /// <param name="table">Таблица/представление объекта модели, правая в соединении</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field(ParameterGroup link, ParameterGroup table, string fieldName)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(link, table), fieldName);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum1">Перечисление имён объектов модели</typeparam>
        /// <typeparam name="TEnum2">Перечисление значений полей объекта модели</typeparam>
        /// <param name="link">Таблица/представление объекта модели, левая в соединении</param>
        /// <param name="table">Таблица/представление объекта модели, правая в соединении</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field<TEnum1, TEnum2>(ParameterGroup link, TEnum1 table, TEnum2 fieldName) where TEnum1 : Enum where TEnum2 : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(link, table), fieldName.EnumToString());
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="link">Таблица/представление объекта модели, левая в соединении</param>
        /// <param name="table">Таблица/представление объекта модели, правая в соединении</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public string Field<TEnum>(ParameterGroup link, ParameterGroup table, TEnum fieldName) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(link, table), fieldName.EnumToString());
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="link">Таблица/представление объекта модели, левая в соединении</param>
        /// <param name="table">Таблица/представление объекта модели, правая в соединении</param>
        /// <param name="field">Параметр запроса</param>
        public virtual string Field(ParameterGroup link, ParameterGroup table, ParameterInfo field)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(link, table), field.FieldName);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="link">Таблица/представление объекта модели, левая в соединении</param>
        /// <param name="table">Таблица/представление объекта модели, правая в соединении</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        /// <param name="addAlias">Добавить псевдоним поля справа от выражения поля. Формат псевдонима [leftTableName]_[rightTableName]_[propertyName]</param>
        public string Field<TEnum>(ParameterGroup link, ParameterGroup table, TEnum fieldName, bool addAlias) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(link, table), fieldName.EnumToString(), addAlias ? Alias(link, table, fieldName.EnumToString()) : null);
        }

        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="link">Таблица/представление объекта модели, левая в соединении</param>
        /// <param name="table">Таблица/представление объекта модели, правая в соединении</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Field(ParameterGroup link, ParameterGroup table, string fieldName, string alias)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFieldName(Alias(link, table), fieldName, alias);
        }
        /// <summary>
        ///    Возвращает имя поля таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="link">Таблица/представление объекта модели, левая в соединении</param>
        /// <param name="table">Таблица/представление объекта модели, правая в соединении</param>
        /// <param name="field">Параметр запроса</param>
        /// <param name="addAlias">Добавить псевдоним поля справа от выражения поля. Формат псевдонима [leftTableName]_[rightTableName]_[propertyName]</param>
        /// <param name="extendedParameteresValuesSet"></param>
        public virtual string Field(ParameterGroup link, ParameterGroup table, ParameterInfo field, bool addAlias, int extendedParameteresValuesSet = 0)
        {
            ThrowIfDatabaseIsNull();
            if (field is ExtendedParameterInfo extendedParameter)
            {
                var extendedValuesTableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(extendedParameter.TableName, extendedParameteresValuesSet);
                // The alias comes from the static Alias(link, table, field), which takes the
                // field's FieldName.
                return Database.Naming.GetFieldName(extendedValuesTableName, field.FieldName, addAlias ? Alias(link, table, field) : null);
            }
            else
            {
                return Database.Naming.GetFieldName(Alias(link, table), field.FieldName, addAlias ? Alias(link, table, field) : null);
            }
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Имя таблицы/представления объекта модели</param>
        public string Table(string tableName)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(tableName);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление таблиц/представлений объекта модели</typeparam>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        public string Table<TEnum>(TEnum tableName) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(tableName);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="table">Таблица/представление объекта модели</param>
        public string Table(ParameterGroup table)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(table.TableName);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Имя таблицы/представления объекта модели</param>
        /// <param name="temporary">Признак временной таблицы</param>
        public string Table(string tableName, bool temporary)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(tableName, temporary);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление таблиц/представлений объекта модели</typeparam>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        /// <param name="temporary">Признак временной таблицы</param>
        public string Table<TEnum>(TEnum tableName, bool temporary) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(tableName, temporary);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Имя таблицы/представления объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Table(string tableName, string alias)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(tableName, alias);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление таблиц/представлений объекта модели</typeparam>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Table<TEnum>(TEnum tableName, string alias) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(tableName, alias);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="addAlias">Добавить псевдоним таблицы/представления справа от выражения. Формат псевдонима [table name]_[unique number]</param>
        public string Table(ParameterGroup table, bool addAlias)
        {
            ThrowIfDatabaseIsNull();
            // This is routed through Table(ParameterGroup, string), which always passes temporary
            // = false.
            return Table(table, addAlias ? Alias(table) : null);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        public string Table(ParameterGroup table, string alias)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(table.TableName, alias, false);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="link">Таблица/представление объекта модели, левая в соединении</param>
        /// <param name="table">Таблица/представление объекта модели, правая в соединении</param>
        public string Table(ParameterGroup link, ParameterGroup table)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(table.TableName, Alias(link, table), false);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="tableName">Имя таблицы/представления объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        /// <param name="temporary">Признак временной таблицы</param>
        public string Table(string tableName, string alias, bool temporary)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(tableName, alias, temporary);
        }

        /// <summary>
        ///    Возвращает имя таблицы/представления объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <typeparam name="TEnum">Перечисление таблиц/представлений объекта модели</typeparam>
        /// <param name="tableName">Таблица/представление объекта модели</param>
        /// <param name="alias">Псевдоним таблицы/представления</param>
        /// <param name="temporary">Признак временной таблицы</param>
        public string Table<TEnum>(TEnum tableName, string alias, bool temporary) where TEnum : Enum
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableName(tableName, alias, temporary);
        }

        /// <summary>
        ///    Возвращает имя функции базы данных объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="function">Имя функции объекта модели</param>
        /// <param name="arguments">Аргументы</param>
        public string Func(string function, params object[] arguments)
        {
            return Func(function, false, arguments);
        }

        /// <summary>
        ///    Возвращает имя функции базы данных объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="function">Имя функции объекта модели</param>
        /// <param name="noPlatformAliasCheck">Пропустить проверку существования функции в текущей платформе</param>
        /// <param name="arguments">Аргументы</param>
        public string Func(string function, bool noPlatformAliasCheck, params object[] arguments)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetFunction(function, noPlatformAliasCheck, arguments);
        }

        /// <summary>
        ///    Возвращает имя функции базы данных объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="alias">Псевдоним табличной функции</param>
        /// <param name="function">Имя функции объекта модели</param>
        /// <param name="arguments">Аргументы</param>
        public string TabFunc(string function, string alias, params object[] arguments)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetTableFunction(false, function, alias, arguments);
        }

        /// <summary>
        ///    Возвращает имя хранимой процедуры объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="procedure">Имя хранимой процедуры объекта модели</param>
        public string Proc(string procedure, params object[] arguments)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetProcedure(procedure, arguments);
        }

        /// <summary>
        /// Создать псевдоним по имени таблицы и полю в объектной модели.
        /// Псевдоним строится по формату [<paramref name="tableAlias"/>]_[<paramref name="fieldName"/>].
        /// Псевдоним очищается от заключающих символов конкретной СУБД
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="tableAlias">Псевдоним таблицы/представления объекта модели</param>
        /// <param name="fieldName">Имя поля объекта модели</param>
        public static string Alias<TEnum>(string tableAlias, TEnum fieldName) where TEnum : Enum
        {
            return Extensions.DbSystemObjectsNameFactory.Alias(tableAlias, fieldName);
        }

        /// <summary>
        /// Создать псевдоним по таблице в объектной модели.
        /// Псевдоним очищается от заключающих символов конкретной СУБД
        /// </summary>
        /// <param name="table">Таблица/представление объекта модели</param>
        public virtual string Alias(ParameterGroup table)
        {
            return Extensions.DbSystemObjectsNameFactory.Alias(table);
        }

        /// <summary>
        /// Создать псевдоним по корневой таблице и таблице в объектной модели
        ///
        /// Псевдоним строится по формату [<paramref name="link"/>_<paramref name="table"/>].
        /// Псевдоним очищается от заключающих символов конкретной СУБД
        /// </summary>
        /// <typeparam name="TEnum">Перечисление таблиц/представлений объекта модели</typeparam>
        /// <param name="link">Корневая таблица</param>
        /// <param name="table">Таблица/представление объекта модели</param>
        public virtual string Alias<TEnum>(ParameterGroup link, TEnum table) where TEnum : Enum
        {
            return Extensions.DbSystemObjectsNameFactory.Alias(link, table);
        }

        /// <summary>
        /// Создать псевдоним по корневой таблице и таблице в объектной модели.
        ///
        /// Псевдоним строится по формату [<paramref name="link"/>_<paramref name="table"/>].
        /// Псевдоним очищается от заключающих символов конкретной СУБД
        /// </summary>
        /// <param name="link">Корневая таблица</param>
        /// <param name="table">Таблица/представление объекта модели</param>
        public virtual string Alias(ParameterGroup link, ParameterGroup table)
        {
            return Extensions.DbSystemObjectsNameFactory.Alias(link, table);
        }

        /// <summary>
        /// Создать псевдоним по имени таблицы и полю в объектной модели.
        ///
        /// Псевдоним строится по формату [<paramref name="link"/>.RefName]_[<paramref name="table"/>.RefName]_[<paramref name="field"/>].
        /// Псевдоним очищается от заключающих символов конкретной СУБД
        /// </summary>
        /// <param name="link">Корневая таблица</param>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="field">Параметр запроса</param>
        public static string Alias(ParameterGroup link, ParameterGroup table, ParameterInfo field)
        {
            return Extensions.DbSystemObjectsNameFactory.Alias(link, table, field.FieldName);
        }

        /// <summary>
        /// Создать псевдоним по псевдониму соединения и параметру запроса в объектной модели.
        ///
        /// Псевдоним строится по формату [<paramref name="joinAlias"/>]_[<paramref name="field"/>.RefName].
        /// Псевдоним очищается от заключающих символов конкретной СУБД
        /// </summary>
        /// <param name="joinAlias">Корневая таблица</param>
        /// <param name="field">Параметр определённого типа</param>
        public static string Alias(string joinAlias, ExtendedParameterInfo field)
        {
            return Extensions.DbSystemObjectsNameFactory.Alias(joinAlias, field);
        }

        /// <summary>
        /// Создать псевдоним по имени таблицы и полю в объектной модели.
        ///
        /// Псевдоним строится по формату [<paramref name="link"/>.RefName]_[<paramref name="table"/>.RefName]_[<paramref name="field"/>].
        /// Псевдоним очищается от заключающих символов конкретной СУБД.
        /// </summary>
        /// <typeparam name="TEnum">Перечисление значений полей объекта модели</typeparam>
        /// <param name="link">Корневая таблица</param>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="field">Имя поля объекта модели</param>
        public static string Alias<TEnum>(ParameterGroup link, ParameterGroup table, TEnum field) where TEnum : Enum
        {
            return Extensions.DbSystemObjectsNameFactory.Alias(link, table, field.EnumToString());
        }

        /// <summary>
        /// Создать псевдоним по имени таблицы и полю в объектной модели.
        ///
        /// Псевдоним строится по формату [<paramref name="link"/>.RefName]_[<paramref name="table"/>.RefName]_[<paramref name="field"/>].
        /// Псевдоним очищается от заключающих символов конкретной СУБД.
        /// </summary>
        /// <param name="link">Корневая таблица</param>
        /// <param name="table">Таблица/представление объекта модели</param>
        /// <param name="field">Имя поля объекта модели</param>
        public static string Alias(ParameterGroup link, ParameterGroup table, string field)
        {
            return Extensions.DbSystemObjectsNameFactory.Alias(link, table, field);
        }

        /// <summary>
        ///    Возвращает имя ограничения таблицы объекта базы данных в соответствии с выбранной архитектурой
        /// </summary>
        /// <param name="constraint">Имя ограничения таблицы/представления объекта модели</param>
        public string Constraint(string constraint)
        {
            ThrowIfDatabaseIsNull();
            return Database.Naming.GetConstraintName(constraint);
        }

        /// <inheritdoc/>
        public virtual long GenerateUniqueId()
        {
            var naming = NamingTopOwner;

            // Interlocked keeps ids distinct even when several threads generate at once.
            return !ReferenceEquals(naming, this)?
                   naming.GenerateUniqueId()
                 : Interlocked.Increment(ref _uniqueNumber);
        }

        /// <inheritdoc/>
        public virtual void ResetUniqueId(long toValue = 1)
        {
            Interlocked.Exchange(ref _uniqueNumber, toValue);
        }

        /// <inheritdoc/>
        public virtual string GenerateUniqueAlias(string startAlias = "")
        {
            // With an empty or blank start, the prefix "_AA_UNIQUE_" is used. With the first id,
            // 2, that gives "_AA_UNIQUE__2"; with "t" it gives "t_2".
            var aliasStart = !string.IsNullOrWhiteSpace(startAlias) ? startAlias.Trim() : "_AA_UNIQUE_";

            return $"{aliasStart}_{GenerateUniqueId()}";
        }

        /// <inheritdoc/>
        public virtual string GetAliasByTemplate(string aliasTemplate)
        {
            // The %%AutoAlias%% placeholder is replaced with a freshly generated unique alias.
            // Each call consumes an id, and every occurrence gets the same alias.
            if (aliasTemplate.Contains("%%AutoAlias%%"))
            {
                aliasTemplate = aliasTemplate.Replace("%%AutoAlias%%", GenerateUniqueAlias());
            }
            else
            {
                // Считаем, что в шаблон включён базовый псевдоним объект, основанного на нём на основе определённого критерия (126864)
                aliasTemplate = CommonSqlExtensions.ExtractAlias(aliasTemplate);
            }

            return aliasTemplate;
        }

        /// <summary>
        /// Владелец, который определяет уникальность AliasNumber
        /// </summary>
        public IUniqueNaming NamingOwner { get; set; }

        /// <summary>
        /// Корень допустимо-проверяемого Naming, который определяет уникальность AliasNumber
        /// </summary>
        public IUniqueNaming NamingTopOwner
        {
            // Follows NamingOwner links to the last non-null owner. With no owner, it returns
            // this.
            get
            {
                var owner = NamingOwner;
                var topOwner = owner;

                while (owner != null)
                {
                    topOwner = owner;
                    owner = owner.NamingOwner;
                }

                return topOwner ?? this;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ThrowIfDatabaseIsNull()
        {
            if (Database == null)
                throw new InvalidOperationException("Database is null");
        }
    }
}
