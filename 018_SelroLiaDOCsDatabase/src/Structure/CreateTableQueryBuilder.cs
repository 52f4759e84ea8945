/*
 * Builds a CREATE TABLE statement for SQL Server, PostgreSQL or Oracle from columns added one at a
 * time, and manages the sequences behind identity and sequenced columns. The Add methods render
 * each column at once into server-specific definition text kept in an ordered list, while the
 * identity column and primary key are stored apart and rendered by the Get*Text methods.
 * ChecksBeforeExecution creates the table's sequences when CreateSequences is set, and after
 * execution the lead sequence is attached to the identity or first key column. The table and
 * column existence caches are updated along the way, each with a rollback action that removes the
 * entries again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.Database.Structure
{
    public partial class CreateTableQueryBuilder : StructureQuery
    {
        #region Класс IdentityField

        /// <summary>
        /// Settings of the single identity column, captured by AddIndentityField and read when the
        /// statement text is built and when sequences are created or attached.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("IdentityField: FieldName={FieldName}; Type={Type}")]
        private class IdentityField
        {
            public string FieldName;
            public string SequenceName;
            public ParameterTypeId Type;
            public long MinValue;
            public long MaxValue;
            public long Increment;
        }

        #endregion

        private const string _sequenceRegexPattern = @"SQI?_.*NEXTVAL";
        /// <summary>
        /// Cuts the sequence name out of a match of the pattern above; the dot is not a word
        /// character, so SQ_ORDERS.NEXTVAL yields SQ_ORDERS.
        /// </summary>
        private const string _sequenceNameRegexPattern = @"SQI?_[_\w]+";
        private const string _temporary = "TEMPORARY";

        /// <summary>
        /// Computed once in the constructor from the table name it was given; setting TableName
        /// later does not change it, although it is used in field definitions and key names.
        /// </summary>
        private readonly string _tableNameOnly;
        private PrimaryKey _primaryKey;
        /// <summary>
        /// At most one identity column; a later AddIndentityField call replaces it.
        /// </summary>
        private IdentityField _identityField;
        /// <summary>
        /// Column definitions in the order they were added; an exact duplicate text is skipped, so
        /// adding the same column twice with the same settings emits it once.
        /// </summary>
        private readonly List<string> _fieldDefinitions = new List<string>();
        private readonly bool _isTemporaryTable;

        public bool CreateSequences { get; set; } = true;

        public CreateTableQueryBuilder
        (
            string tableName,
            DatabaseGateway database,
            bool isTemporaryTable = false
        ) : base(database)
        {
            TableName = tableName;
            _isTemporaryTable = isTemporaryTable;
            _tableNameOnly = CommonSqlExtensions.GetTableNameOnly(Database.Schema, Database.DatabaseServer, TableName);
        }

        public string TableName { get; set; }
        public string SequenceName { get; set; }

        public override string ShortDescription => "CREATE TABLE " + TableName;

        /// <summary>
        /// Maps each enum value to its field name through Field and delegates to the string
        /// overload.
        /// </summary>
        public void SetPrimaryKey(string name, params Enum[] fields)
        {
            string[] fieldNames = fields?.Select(field => Field(field.EnumToString())).ToArray();

            SetPrimaryKey(name, fieldNames);
        }

        public void SetPrimaryKey(string pkName, params string[] fields)
        {
            // An empty field list clears any primary key set earlier instead of creating one
            // without columns.
            if (fields.Length == 0)
            {
                _primaryKey = null;
                return;
            }

            _primaryKey = new PrimaryKey(_tableNameOnly, pkName, fields);
        }

        public void AddIndentityField<TEnum>(TEnum name, ParameterTypeId type = ParameterTypeId.Int, long minValue = 1, long maxValue = 0,
            long increment = 1) where TEnum : Enum
        {
            AddIndentityField(Field(name), type, minValue, maxValue, increment);
        }

        /// <summary>
        /// SequenceName is copied into the identity settings here, so it has to be set before this
        /// call to take effect.
        /// </summary>
        public void AddIndentityField(string fieldName, ParameterTypeId type = ParameterTypeId.Int, long minValue = 1, long maxValue = 0,
            long increment = 1)
        {
            _identityField = new IdentityField
            {
                FieldName = fieldName,
                SequenceName = SequenceName,
                Type = type,
                MinValue = minValue,
                MaxValue = maxValue,
                Increment = increment
            };

            // Only PostgreSQL renders the identity column into the definition list now; SQL Server
            // and Oracle render it from _identityField when the statement text is built.
            if (DatabaseServer == DatabaseServerType.PostgreSql)
            {
                // The sequence is named after SequenceName when set, else after the bare table
                // name, with the SQ_ prefix.
                string sequenceName = Database.Naming.GetTableName(DbSystemObjectsNameFactory.GenerateSequenceName
                (
                    Database.Schema,
                    DatabaseServer,
                    DatabaseServerVersion,
                    string.IsNullOrEmpty(SequenceName) ? _tableNameOnly : SequenceName,
                    "SQ_"
                ));
                string definition = PostgreSqlFieldDefinition.GetText(Database.ServerVersion, Database.Schema, _tableNameOnly, fieldName,
                    type, -1, false, false, null, null, true, false, sequenceName);
                if (!_fieldDefinitions.Contains(definition))
                    _fieldDefinitions.Add(definition);
            }
        }

        public void AddSequencedField(string fieldName, string sequenceName, ParameterTypeId type = ParameterTypeId.Int)
        {
            // The prefix is what ExtractFrom returns for sequenceName with an empty start marker
            // and an underscore as end marker; without a sequence name it is SQ_.
            string sequencePrefix = string.IsNullOrEmpty(sequenceName)
                ? "SQ_"
                : StringsHelper.ExtractFrom(sequenceName, "", "_");

            string definition = null;
            // If the extracted prefix is SQI, SQI_ is passed; if it is empty, SQ_ is used. The
            // base name is the full TableName when no sequence name is given.
            string fixedSequenceName = Database.Naming.GetTableName(DbSystemObjectsNameFactory.GenerateSequenceName
            (
                Database.Schema,
                DatabaseServer,
                DatabaseServerVersion,
                string.IsNullOrEmpty(sequenceName) ? TableName : sequenceName,
                (string.IsNullOrEmpty(sequencePrefix) ? "SQ_" : sequencePrefix + "_")
            ));
            // A sequence default is written only when the caller named a sequence; otherwise the
            // column is created without one.
            bool useSequence = !string.IsNullOrEmpty(sequenceName);

            if (DatabaseServer == DatabaseServerType.PostgreSql)
            {
                definition = PostgreSqlFieldDefinition.GetText(Database.ServerVersion, Database.Schema, _tableNameOnly, fieldName, type, -1, false,
                    useSequence, useSequence ? PostgreSqlFieldDefinition.GetDefaultSequenceValue(fixedSequenceName) : null, null, false, false,
                    fixedSequenceName);
            }
            else if (DatabaseServer == DatabaseServerType.SqlServer)
            {
                definition = SqlFieldDefinition.GetText(Database.ServerVersion, Database.Schema, _tableNameOnly, fieldName, type, -1, false,
                    useSequence, useSequence ? SqlFieldDefinition.GetDefaultSequenceValue(fixedSequenceName) : null, null, false, false,
                    fixedSequenceName, 1, 1);
            }
            else if (DatabaseServer == DatabaseServerType.Oracle)
            {
                // On Oracle the column is a plain non-null column with no default; the sequence is
                // handled apart from the column text.
                definition = OracleFieldDefinition.GetText(fieldName, type, -1, false, null, -1);
            }

            // On servers other than PostgreSQL, SQL Server and Oracle definition stays null, and a
            // null entry is added to the list.
            if (!_fieldDefinitions.Contains(definition))
                _fieldDefinitions.Add(definition);
        }

        public void AddField<TEnum>(TEnum fieldName, ParameterTypeId type, int size = -1, bool nullable = false, string defaultValue = null, string defaultConstraint = null) where TEnum : Enum
        {
            AddField(Field(fieldName), type, size, nullable, defaultValue, defaultConstraint);
        }

        public void AddField(ParameterInfo field, bool createDefault = true)
        {
            EscapedValue value = null;
            if (createDefault && !Database.ValuesManager.TryParseDefaultValue(field, null, out value))
                value = null; 

            AddField(Field(field), field.RealParameterType, field.RealLength, field.Nullable, (string)value, null);
        }

        /// <summary>
        /// Works out from the stored default value whether the column is fed by a sequence, then
        /// routes it to the identity, sequenced or plain path.
        /// </summary>
        internal void AddField(FieldInfo field)
        {
            var defaultValue = field.DefaultValue;
            var valuesManager = Database.ValuesManager;

            if (!string.IsNullOrEmpty(defaultValue))
            {
                if (defaultValue.Contains("(nextval('", StringComparison.OrdinalIgnoreCase))
                {
                    // string pattern: “nextval('dbo."{fullName}"'“
                    // i.e.: (nextval('dbo."SQI_NOTIFICATION"'::regclass))
                    field.SequenceName = StringsHelper.ExtractFrom(defaultValue, "(nextval('dbo.\"", "\"')");
                }
                else if (defaultValue.Contains("NEXT VALUE FOR", StringComparison.OrdinalIgnoreCase))
                {
                    // Three forms are tried in turn until one yields a name: with the [dbo].
                    // schema after NEXT VALUE FOR, with only brackets, and finally any
                    // [dbo].[name] in the text.
                    field.SequenceName = StringsHelper.ExtractFrom(defaultValue, "(NEXT VALUE FOR [dbo].[", "]");
                    if (string.IsNullOrEmpty(field.SequenceName))
                        // В некоторых таблицах имя последовательности внутри скобок - "[SQI_...]", регистр не важен
                        field.SequenceName = StringsHelper.ExtractFrom(defaultValue, "next value for [", "]");
                    if (string.IsNullOrEmpty(field.SequenceName))
                        field.SequenceName = StringsHelper.ExtractFrom(defaultValue, "[dbo].[", "]");
                }
                else
                {
                    // Reached for defaults in neither the PostgreSQL nor the SQL Server form, such
                    // as SQ_ORDERS.NEXTVAL.
                    var match = Regex.Match(defaultValue, _sequenceRegexPattern, RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        if (Database.DatabaseServer == DatabaseServerType.SqlServer)
                        {
                            // On SQL Server such a default is dropped, so the column is created
                            // with no default and no sequence.
                            defaultValue = string.Empty;
                        }
                        else if (Database.DatabaseServer == DatabaseServerType.PostgreSql)
                        {
                            // Для PostgreSQL

                            match = Regex.Match(match.Value, _sequenceNameRegexPattern, RegexOptions.IgnoreCase);
                            // On PostgreSQL SQ_ORDERS.NEXTVAL gives SequenceName SQ_ORDERS, which
                            // sends the column down the sequenced path below; on Oracle neither
                            // branch runs and the default text is kept.
                            if (match.Success)
                                field.SequenceName = match.Value;
                        }
                    }
                }
            }

            // Identity has priority over a sequence name, and either one takes the place of the
            // plain default handling.
            if (field.Identity)
            {
                AddIndentityField(Field(field.Name), field.Type, field.IdentityMinValue, field.IdentityMaxValue, field.IdentityIncrement);
            }
            else if (!string.IsNullOrEmpty(field.SequenceName))
            {
                AddSequencedField(Field(field.Name), field.SequenceName, field.Type);
            }
            else
            {
                // Plain columns only: the stored default is normalised before it is passed on, and
                // an empty default stays as it is.
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    // Текстовые столбцы могут содержать в себе "DEFAULT ''".
                    if (Database.DatabaseServer == DatabaseServerType.Oracle && ParameterTypeInfo.IsString(field.Type) && defaultValue.Trim('(', ')', 'N') == "''")
                        defaultValue = valuesManager.EmptyStringValue;

                    // На уровне инфраструктурных функций требуется, чтобы значение по умолчанию для текстовых столбцов
                    // передавалось в виде литерала, а не в виде значения.
                    if (Database.DatabaseServer == DatabaseServerType.PostgreSql && defaultValue == "\u0001")
                        defaultValue = valuesManager.BasicEmptyStringValue;

                    defaultValue = valuesManager.ConvertDefaultValue(field.Type, defaultValue);
                }

                // The constraint name goes through Constraint only when one is stored; otherwise
                // null is passed so that no named constraint is written.
                string defaultConstraint = string.IsNullOrEmpty(field.DefaultConstraint) ? null : Constraint(field.DefaultConstraint);
                AddField(Field(field.Name), field.Type, field.Length, field.Nullable, defaultValue, defaultConstraint, field.Scale);
            }
        }

        /// <summary>
        /// Renders the column for the current server and marks it as existing in the column cache
        /// before the table is created; a rollback action removes that entry again.
        /// </summary>
        public void AddField(string fieldName, ParameterTypeId type, int size, bool nullable, string defaultValue,
            string defaultConstraint = null, int scale = -1)
        {
            switch (Database.DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                    AddFieldMssql(fieldName, type, size, nullable, defaultValue, defaultConstraint, scale);
                    break;
                case DatabaseServerType.PostgreSql:
                    AddFieldPostgre(fieldName, type, size, nullable, defaultValue, defaultConstraint, scale);
                    break;
                case DatabaseServerType.Oracle:
                    AddFieldOracle(fieldName, type, size, nullable, defaultValue, scale);
                    break;
                default:
                    // Any server other than the three handled ones is rejected here, before the
                    // cache is touched.
                    throw new ArgumentException($"DatabaseServer = {Database.DatabaseServer}");
            }

            TableColumnsExistCache.Instance.SetColumnExists(Database, TableName, fieldName, true);
            Database.AddAfterRollbackAction(() => TableColumnsExistCache.Instance.RemoveColumn(Database, TableName, fieldName));
        }

        private void AddFieldMssql(string fieldName, ParameterTypeId type, int size, bool nullable, string defaultValue, string defaultConstraint, int scale = -1)
        {
            // The column name is used as given, unlike the PostgreSQL path, which passes it
            // through Field again.
            var definition = SqlFieldDefinition.GetText(Database.ServerVersion, Database.Schema, _tableNameOnly, fieldName, type, size, nullable, true, defaultValue, defaultConstraint, false, false,
                string.Empty, 1, 1, scale);
            if (!_fieldDefinitions.Contains(definition))
                _fieldDefinitions.Add(definition);
        }

        private void AddFieldPostgre(string fieldName, ParameterTypeId type, int size, bool nullable, string defaultValue, string defaultConstraint, int scale = -1)
        {
            // В PostgreSQL Interval - это отдельный внутренний тип - конвертация должна была произойти раньше
            if (type == ParameterTypeId.TinyInt)
                type = ParameterTypeId.SmallInt;

            if (!string.IsNullOrEmpty(defaultValue))
                defaultValue = Database.ValuesManager.ConvertDefaultValue(type, defaultValue);

            var definition = PostgreSqlFieldDefinition.GetText(Database.ServerVersion, Database.Schema, _tableNameOnly, Field(fieldName),
                type, size, nullable, true, defaultValue, defaultConstraint, false, false, string.Empty, scale);
            if (!_fieldDefinitions.Contains(definition))
                _fieldDefinitions.Add(definition);
        }

        private void AddFieldOracle(string fieldName, ParameterTypeId type, int size, bool nullable, string defaultValue, int scale = -1)
        {
            if (!string.IsNullOrEmpty(defaultValue))
                defaultValue = Database.ValuesManager.ConvertDefaultValue(type, defaultValue);

            var definition = OracleFieldDefinition.GetText(fieldName, type, size, nullable, defaultValue, scale);
            if (!_fieldDefinitions.Contains(definition))
                _fieldDefinitions.Add(definition);
        }

        /// <summary>
        /// Marks the table as existing, with a rollback action that removes it from both caches.
        /// For servers other than PostgreSQL it also attaches the lead sequence, which PostgreSQL
        /// does in ExecutePostgreSql.
        /// </summary>
        internal override void AfterExecution(object executeResult)
        {
            TableExistCache.Instance.SetTableExists(Database, TableName, true);
            Database.AddAfterRollbackAction(() =>
            {
                TableColumnsExistCache.Instance.RemoveTable(Database, TableName);
                TableExistCache.Instance.RemoveTable(Database, TableName);
            });

            if (CreateSequences)
            {
                if (DatabaseServer != DatabaseServerType.PostgreSql)
                    InternalAttachPkSequenceToTableColumn();
            }

            // Oracle also records the bare table name in its own name cache.
            if (DatabaseServer == DatabaseServerType.Oracle)
                OracleTableNamesCache.AddTableNameToCache(_tableNameOnly);
        }

        /// <summary>
        /// SQL Server text: the identity column, if any, comes first, then the collected
        /// definitions, then a clustered primary key.
        /// </summary>
        public override void GetSqlText(StringBuilder builder)
        {
            builder
                .AppendLine($"CREATE TABLE {TableName}")
                .AppendLine("(");

            // A copy is used so that removing entries covered by the identity column does not
            // change the stored list.
            List<string> fieldDefinitions = new List<string>(_fieldDefinitions);

            if (_identityField != null)
            {
                // The sequence name is used only when the server supports sequences; otherwise an
                // empty name is passed.
                string sequenceName = Database.Features.IsSupported_Sequences
                    ? _identityField.SequenceName
                    : string.Empty;

                // The identity size is 8 for BigInt and 4 for any other type, and the column is
                // non-null.
                string fieldDefinition = SqlFieldDefinition.GetText(Database.ServerVersion, Database.Schema, _tableNameOnly, _identityField.FieldName, _identityField.Type,
                    _identityField.Type == ParameterTypeId.BigInt ? 8 : 4, false, true, null, null, true, false,
                    sequenceName, _identityField.MinValue, _identityField.Increment);
                builder.Append(fieldDefinition);
                // Any collected definition that the identity text starts with is dropped, so the
                // identity column is not written twice.
                fieldDefinitions.RemoveAll(field => fieldDefinition.StartsWith(field));

                // A comma follows the identity column only if other definitions remain after that
                // removal.
                if (fieldDefinitions.Count > 0)
                    builder.AppendLine(",");
            }

            for (int i = 0; i < fieldDefinitions.Count; ++i)
            {
                builder.Append('\t').Append(fieldDefinitions[i]);

                if (i < (fieldDefinitions.Count - 1))
                    builder.AppendLine(",");
            }

            if (_primaryKey != null)
            {
                builder.AppendLine(",");

                if (!string.IsNullOrEmpty(_primaryKey.KeyName))
                    builder.AppendFormat("CONSTRAINT {0} ", _primaryKey.KeyName);

                builder
                    .Append("PRIMARY KEY CLUSTERED (")
                    .Append(_primaryKey.Fields.Join(", "))
                    .Append(')');
            }

            builder
                .AppendLine()
                .Append(')');
        }

        /// <summary>
        /// PostgreSQL text: the identity column is already in the definition list, so it is not
        /// handled apart, and the key is written without CLUSTERED.
        /// </summary>
        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder
                .AppendLine("CREATE " + (_isTemporaryTable ? "TEMPORARY " : string.Empty) + $"TABLE {TableName}")
                .AppendLine("(");

            for (int i = 0; i < _fieldDefinitions.Count; ++i)
            {
                builder.Append('\t').Append(_fieldDefinitions[i]);

                if (i < (_fieldDefinitions.Count - 1))
                    builder.AppendLine(",");
            }

            if (_primaryKey != null)
            {
                builder.AppendLine(",").Append('\t');

                if (!string.IsNullOrEmpty(_primaryKey.KeyName))
                    builder.AppendFormat("CONSTRAINT {0} ", _primaryKey.KeyName);

                builder
                    .Append("PRIMARY KEY (")
                    .Append(_primaryKey.Fields.Join(", "))
                    .Append(')');
            }

            builder
                .AppendLine()
                .Append(')');

            // A temporary table gets ON COMMIT DROP, so PostgreSQL drops it when the creating
            // transaction commits.
            if (_isTemporaryTable)
            {
                builder
                    .AppendLine()
                    .Append("ON COMMIT DROP");
            }

            builder
                .Append(';');
        }

        /// <summary>
        /// SQL Server marks the table as existing before execution, as well as in AfterExecution.
        /// Sequences are created before the base checks run, so they exist when the statement runs.
        /// </summary>
        internal override void ChecksBeforeExecution()
        {
            if (Database.DatabaseServer == DatabaseServerType.SqlServer)
            {
                TableExistCache.Instance.SetTableExists(Database, TableName, true);
                Database.AddAfterRollbackAction(() =>
                {
                    TableColumnsExistCache.Instance.RemoveTable(Database, TableName);
                    TableExistCache.Instance.RemoveTable(Database, TableName);
                });
            }

            if (CreateSequences)
            {
                InternalCreateTableSequences();
            }

            base.ChecksBeforeExecution();
        }

        /// <summary>
        /// Attaches the lead sequence right after the table is created, whatever the value of
        /// CreateSequences.
        /// </summary>
        public override object ExecutePostgreSql(ExecuteType type)
        {
            object result = base.ExecutePostgreSql(type);

            InternalAttachPkSequenceToTableColumn();

            return result;
        }

        public override object ExecuteOracle(ExecuteType type)
        {
            return CreateOracleTable(type);
        }

        /// <summary>
        /// Builds the Oracle text here and runs it straight through Database.Execute with the
        /// current parameters.
        /// </summary>
        private object CreateOracleTable(ExecuteType executeType)
        {
            var builder = new StringBuilder();
            GetOracleText(builder);

            return Database.Execute(executeType, builder.ToString(), GetParametersSnapshot());
        }

        /// <summary>
        /// Oracle text: the identity column is written as a plain non-null column of the mapped
        /// type, with no sequence in the column text.
        /// </summary>
        public override void GetOracleText(StringBuilder builder)
        {
            builder
                .AppendLine("CREATE " + (_isTemporaryTable ? "GLOBAL TEMPORARY " : string.Empty) + $"TABLE {TableName}")
                .AppendLine("(");

            if (_identityField != null)
            {
                builder.AppendFormat("\t{0} {1} NOT NULL", _identityField.FieldName,
                    Database.ValuesManager.GetDbType(_identityField.Type, 0));

                if (_fieldDefinitions.Count > 0)
                    builder.AppendLine(",");
            }

            for (int i = 0; i < _fieldDefinitions.Count; ++i)
            {
                builder.Append('\t').Append(_fieldDefinitions[i]);

                if (i < (_fieldDefinitions.Count - 1))
                    builder.AppendLine(",");
            }

            if (_primaryKey != null)
            {
                // The constraint name comes from GeneratePkConstraintName with the PK_ prefix, but
                // it is written only when the key was given a name.
                var primaryKeyName = DbSystemObjectsNameFactory.GeneratePkConstraintName(Database.Schema, DatabaseServerType.Oracle, Database.ServerVersion, _primaryKey.KeyName, "PK_");

                builder.AppendLine(",").Append('\t');

                if (!string.IsNullOrEmpty(_primaryKey.KeyName))
                    builder.Append("CONSTRAINT " + primaryKeyName + " ");

                builder
                    .Append("PRIMARY KEY (")
                    .Append(_primaryKey.Fields.Join(", "))
                    .Append(')');
            }

            builder
                .AppendLine()
                .Append(')');
        }

        /// <summary>
        /// True for a SQL Server identity column with no SequenceName; in that case no sequence is
        /// attached after creation.
        /// </summary>
        internal bool IsSqlServerIdentity
        {
            get =>
                Database.DatabaseServer == DatabaseServerType.SqlServer &&
                    _identityField != null && string.IsNullOrEmpty(SequenceName);
        }

        /// <summary>
        /// The column a sequence is attached to: the identity column, else the first key column,
        /// else an empty string.
        /// </summary>
        internal string SequenceColumnName => _identityField?.FieldName ?? _primaryKey?.Fields?.FirstOrDefault() ?? string.Empty;

        /// <summary>
        /// Collects the names of every sequence the table needs; it is empty when the server has no
        /// sequences, and duplicates collapse in the set.
        /// </summary>
        public HashSet<string> GetTableSequences()
        {
            var tableSequences = new HashSet<string>(capacity: 2);
            if (!Database.Features.IsSupported_Sequences)
                return tableSequences;

            if (!string.IsNullOrEmpty(SequenceName))
                tableSequences.Add(SequenceName);

            foreach (var fieldDef in _fieldDefinitions)
            {
                // Проверяем нужные фрагменты определения для всех серверов
                string fieldSequenceName = null;

                // For a PostgreSQL default such as nextval('dbo."SQ_ORDERS"'::regclass) the name
                // is the text between the first two double quotes after nextval(, here SQ_ORDERS.
                int ind = fieldDef.IndexOf("nextval(", StringComparison.OrdinalIgnoreCase);
                if (ind >= 0)
                {
                    // PostgreSql
                    fieldSequenceName = StringsHelper.ExtractFrom(fieldDef.Substring(ind), "\"", "\"");
                }
                else
                {
                    // For SQL Server the name is the part between ].[ and the next ] after NEXT
                    // VALUE FOR [, so NEXT VALUE FOR [dbo].[SQ_ORDERS] gives SQ_ORDERS.
                    ind = fieldDef.IndexOf("NEXT VALUE FOR [", StringComparison.OrdinalIgnoreCase);
                    if (ind >= 0)
                    {
                        // SqlServer
                        fieldSequenceName = StringsHelper.ExtractFrom(fieldDef.Substring(ind), "].[", "]");
                    }
                }

                if (!string.IsNullOrEmpty(fieldSequenceName))
                    tableSequences.Add(fieldSequenceName);
            }

            // An identity column with no sequence found anywhere still gets one, named from the
            // table with the SQ_ prefix.
            if (tableSequences.Count == 0 && _identityField != null)
                tableSequences.Add(Database.Naming.GetTableNameOnly(Database.Naming.GetSequenceName(TableName, null, "SQ_")));

            return tableSequences;
        }

        /// <summary>
        /// Creates every sequence returned by GetTableSequences; the lead one is created with the
        /// identity settings and the rest as plain int sequences.
        /// </summary>
        internal void InternalCreateTableSequences()
        {
            if (!Database.Features.IsSupported_Sequences)
                return;

            bool serverIsOracle = Database.DatabaseServer == DatabaseServerType.Oracle;

            var tableSequences = GetTableSequences();
            if (tableSequences.Count == 0)
                return;

            // The lead sequence is the identity's own name, else the first collected name, else
            // SequenceName; InternalAttachPkSequenceToTableColumn picks it in the same order.
            string sequenceName = _identityField?.SequenceName
                ?? tableSequences.First() ?? SequenceName;

            // On Oracle an identity column creates the lead sequence even when no name was found.
            if (!string.IsNullOrEmpty(sequenceName) ||
                (serverIsOracle && _identityField != null))
            {
                // Uses the identity's minimum, maximum and increment, or 1, 0 and 1 without one.
                // The minimum also serves as the start value, and the BigInt flag is set only for
                // a BigInt identity.
                sequenceName = SequencesBuilder.CreateTableSequence(
                    Database,
                    TableName,
                    sequenceName,
                    _identityField?.MinValue ?? 1,
                    _identityField?.MaxValue ?? 0,
                    _identityField?.MinValue ?? 1,
                    _identityField?.Increment ?? 1,
                    1,
                    false,
                    _identityField != null && _identityField.Type == ParameterTypeId.BigInt,
                    true);

                if (!string.IsNullOrEmpty(sequenceName))
                {
                    // The name returned for the lead sequence is removed, so the loop below does
                    // not create it a second time.
                    tableSequences.Remove(sequenceName);
                }
            }

            foreach (var tableSequence in tableSequences)
            {
                SequencesBuilder.CreateTableIntSequence(
                    Database,
                    TableName,
                    tableSequence);
            }
        }

        /// <summary>
        /// Links the lead sequence to SequenceColumnName once the table exists. It is skipped when
        /// the server has no sequences, for a native SQL Server identity, and when there is neither
        /// an identity column nor a SequenceName.
        /// </summary>
        private void InternalAttachPkSequenceToTableColumn()
        {
            if (!Database.Features.IsSupported_Sequences)
                return;

            if (IsSqlServerIdentity)
                return;

            // Тогда нет никаких ведущих последовательностей, чтобы присоединиться к таблице
            if (_identityField == null && string.IsNullOrEmpty(SequenceName))
                return;

            var columnName = SequenceColumnName;
            // The same name InternalCreateTableSequences created: the identity's own, else the one
            // the column definitions name.
            var sequenceName = _identityField?.SequenceName ?? GetTableSequences().FirstOrDefault() ?? SequenceName;

            // Nothing is attached when there is no identity column and no primary key column to
            // name.
            if (!string.IsNullOrEmpty(columnName))
                SequencesBuilder.AttachSequenceToTableColumn(Database, TableName, columnName, sequenceName, true);
        }
    }
}
