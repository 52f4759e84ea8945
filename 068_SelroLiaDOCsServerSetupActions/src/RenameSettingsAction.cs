/*
 * Renames stored setting codes by applying an embedded map of 'old','new' lines to each listed
 * table. Run reads the map and hands its lines to RunCore, which re-parses them into a dictionary
 * for every target table. There are three ways to rewrite codes. With _replaceNamespaces set,
 * everything before the first ".old" is replaced by the new pattern, after duplicates are merged.
 * With a common pattern, rows are grouped by the text found at that pattern. Otherwise each old
 * pattern is replaced in place. All SQL is built from the inherited Database, so the targets can
 * only be enumerated once it is set.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class RenameSettingsAction<TTable> : SetupAction where TTable : Enum
    {
        private const char _dot = '.';
        private const char _comma = ',';
        private const char _bracket = '\'';
        /// <summary>
        /// Separator between the two quoted halves of a map line: the line 'A','B' splits into 'A
        /// and B', and the outer quotes are stripped afterwards.
        /// </summary>
        private static readonly string _separator = $"{_bracket}{_comma}{_bracket}";
        private static readonly string[] _newLineSeparators = { "\n", "\r\n" , Environment.NewLine};

        private readonly string _settingsMapFileName;
        private readonly bool _replaceNamespaces;
        /// <summary>
        /// Each tuple holds a table, its code field, its key field, and the parameter type that
        /// WithOneOfTerm uses for the key lists.
        /// </summary>
        private readonly IEnumerable<(TTable, string, string, ParameterTypeId)> _targetTablesFields;

        /// <summary>
        /// settingsMapFileName names the embedded map of 'old','new' lines; each target is a table,
        /// its code field, its key field and the key's parameter type. The fields are qualified
        /// when the targets are enumerated, once Database is set.
        /// </summary>
        public RenameSettingsAction(string settingsMapFileName, IEnumerable<(TTable, string, string, ParameterTypeId)> targetTablesFields, bool replaceNamespaces)
        {
            _settingsMapFileName = settingsMapFileName;
            _replaceNamespaces = replaceNamespaces;
            _targetTablesFields = targetTablesFields.Select(QualifyTableFieldData);
        }

        protected override void Run(DatabaseSession session)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The map is an embedded resource of the executing assembly, not a file on disk.
            var settingsMapFile = ResourcesRepository.GetFile(assembly, _settingsMapFileName);
            // RemoveEmptyEntries drops blank lines, so a trailing newline does not produce an
            // empty pattern.
            var settingsPatterns = settingsMapFile.Split(_newLineSeparators, StringSplitOptions.RemoveEmptyEntries);
            
            // No common pattern is passed here, so Run always takes the per-pair branch of
            // RunCore.
            RunCore(settingsPatterns);
        }

        internal void RunCore(IEnumerable<string> settingsPatterns, string commonSettingPattern = null)
        {
            foreach (var targetTableFieldData in _targetTablesFields)
            {
                var (targetTable, targetCodeField, targetKeyField, targetCodeFieldType) = targetTableFieldData;

                // The longest old pattern sets how many characters the common-pattern path reads
                // from each code, so every old pattern can be tested as a prefix.
                var oldSettingPatternMaxLength = 0;
                // The map is rebuilt for every target table, so a malformed line fails on the
                // first target before any update is made for it.
                var settingPatternsMap = new Dictionary<string, string>(settingsPatterns.Count());
                foreach (var settingPatternsString in settingsPatterns)
                {
                    var settingPatternParts = settingPatternsString.Split(_separator, StringSplitOptions.None);

                    var oldSettingPattern = settingPatternParts[0];
                    // The first half must begin with a quote. An empty first half throws
                    // IndexOutOfRangeException on the [0] access.
                    oldSettingPattern = oldSettingPattern[0] == _bracket
                        ? oldSettingPattern.Substring(1)
                        : throw new InvalidOperationException(nameof(oldSettingPattern));
                    if (oldSettingPattern.Contains(_bracket))
                    {
                        throw new InvalidOperationException(nameof(oldSettingPattern));
                    }

                    // A line without the separator has no second part, and this index throws.
                    var newSettingPattern = settingPatternParts[1];
                    newSettingPattern = newSettingPattern.Last() == _bracket
                        ? newSettingPattern.Substring(0, newSettingPattern.Length - 1)
                        : throw new InvalidOperationException(nameof(newSettingPattern));
                    if (newSettingPattern.Contains(_bracket))
                    {
                        throw new InvalidOperationException(nameof(newSettingPattern));
                    }

                    // A repeated old pattern makes Add throw ArgumentException, so every old
                    // pattern must be unique in the map.
                    settingPatternsMap.Add(oldSettingPattern, newSettingPattern);
                    oldSettingPatternMaxLength = Math.Max(oldSettingPatternMaxLength, oldSettingPattern.Length);
                }

                // A non-empty common pattern sends the whole map to the grouped path. Otherwise
                // each pair is applied with its own queries.
                if (!String.IsNullOrEmpty(commonSettingPattern))
                {
                    UpdateSettingsByReplaceWithCommonSettingPattern(settingPatternsMap, targetTableFieldData,
                        commonSettingPattern, oldSettingPatternMaxLength);
                }
                else
                {
                    foreach (var settingPatternPair in settingPatternsMap)
                    {
                        UpdateQueryBuilder update;
                        string oldPattern, newPattern;
                        (oldPattern, newPattern) = (settingPatternPair.Key, settingPatternPair.Value);
                        // Namespace mode: for old "Grid" and new "Ns.Forms", a code
                        // "Old.Grid.Width" becomes "Ns.Forms.Grid.Width". Only the text before
                        // ".Grid" is replaced.
                        if (_replaceNamespaces)
                        {
                            var fullOldPattern = $"{_dot}{oldPattern}";
                            // Collects keys of rows that already carry the new prefix (new +
                            // ".old"). Renaming other rows onto the same name would create
                            // duplicates, so these are handled first.
                            var select = SelectQueryBuilder.Create(targetTable, Database);
                            select.AddField(targetKeyField)
                                .WithTerm(targetCodeField, OperationType.Like,
                                    select.Escape(SysFunc.PrepareOperandForLike(newPattern + fullOldPattern, false, false, true)));
                            var rows = select.Get<List<int>>();

                            if (!rows.IsNullOrEmpty())
                            {
                                var targetKeyAlias = AliasBuilder.BuildForEnumTable(targetTable);
                                var subQueryAlias = AliasBuilder.BuildForSubQuery(targetKeyAlias);
                                var targetKeyAliasCodeField = Field(targetKeyAlias, targetCodeField);
                                var subQueryAliasCodeField = Field(subQueryAlias, targetCodeField);
                                foreach (var row in rows)
                                {
                                    // The correlated subquery matches another row (key not equal
                                    // to row) whose code, from ".old" onward, equals row's code
                                    // from ".old" onward. That is the old-named twin of an already
                                    // renamed row.
                                    var innerQueryBuilder =
                                        SelectQueryBuilder.Create(targetTable, subQueryAlias, Database)
                                            .AddValueField(1, string.Empty, true).WithTerm(subQueryAlias, targetKeyField, OperationType.Equal, row).
                                            WithTerm(targetKeyAlias, targetKeyField, OperationType.NotEqual, row);
                                    
                                    var innerEndIndex = SysFunc.CharIndex((string)innerQueryBuilder.Escape(fullOldPattern), subQueryAliasCodeField);
                                    innerEndIndex = SysFunc.Substr(subQueryAliasCodeField, innerEndIndex, SysFunc.Length(subQueryAliasCodeField));
                                    
                                    var innerStartIndex = SysFunc.CharIndex((string)innerQueryBuilder.Escape(fullOldPattern), targetKeyAliasCodeField);
                                    innerStartIndex = SysFunc.Substr(targetKeyAliasCodeField, innerStartIndex, SysFunc.Length(targetKeyAliasCodeField));
                                    
                                    innerQueryBuilder.WithTerm(innerStartIndex, OperationType.Equal, innerEndIndex);

                                    var queryReplaceNamespaces = SelectQueryBuilder.Create(targetTable, targetKeyAlias, Database)
                                        .AddField(targetKeyField)
                                        .AddField(SettingParameterNames.Type);
                                    // The outer query returns the key and Type of the twin, found
                                    // through EXISTS on the subquery.
                                    queryReplaceNamespaces.Where.AddOneOfExistsTerm(innerQueryBuilder);

                                    int settingId;
                                    SettingParameterNameType typeId;
                                    using (var reader = queryReplaceNamespaces.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            settingId = reader.GetInt32(0);
                                            typeId = (SettingParameterNameType)reader.GetInt32(1);
                                        }
                                        else
                                        {
                                            // No twin was found. The zero key skips the merge
                                            // below, and the Application type is never used in
                                            // that case.
                                            settingId = 0;
                                            typeId = SettingParameterNameType.Application;
                                        }

                                        // A second twin is ambiguous, so the action stops instead
                                        // of picking one.
                                        if (reader.Read())
                                        {
                                            throw new InvalidOperationException("selectOldSettingIdQuery");
                                        }
                                    }

                                    if (settingId > 0)
                                    {
                                        // The twin is deleted. Settings rows that referenced it
                                        // are repointed to the surviving row, using the ID column
                                        // chosen by the twin's Type.
                                        DeleteQueryBuilder.Create(targetTable, Database).WithTerm(targetKeyField,
                                                OperationType.Equal, settingId)
                                            .ExecuteNonQuery();
                                        var settingFiled = typeId switch
                                        {
                                            SettingParameterNameType.Application => Fields.Settings.ApplicationID,
                                            SettingParameterNameType.Interface => Fields.Settings.InterfaceID,
                                            SettingParameterNameType.Context => Fields.Settings.ContextID,
                                            _ => throw new InvalidOperationException("typeId")
                                        };
                                        UpdateQueryBuilder.Create(SystemTables.Settings, Database).
                                            SetFieldValue(settingFiled, row)
                                            .WithTerm(settingFiled, OperationType.Equal, settingId)
                                            .ExecuteNonQuery();
                                    }
                                }
                            }
                            
                            // Keys already in the new form are excluded so they are not rewritten
                            // a second time. When no row matches, the pair is skipped.
                            var settingIds = GetTargetSettingIds(targetTable, targetCodeField, targetKeyField,
                                fullOldPattern, true, rows);
                            if (settingIds.IsNullOrEmpty())
                            {
                                continue;
                            }

                            update = UpdateQueryBuilder.Create(targetTable, Database);
                            
                            // Builds new + ".old" + the text after the first ".old", so any prefix
                            // before ".old" is dropped. For example, "X.Y.Grid.W" becomes new +
                            // ".Grid.W".
                            var substrIndex = SysFunc.CharIndex((string)update.Escape(fullOldPattern), targetCodeField);
                            substrIndex = SysFunc.Substr(targetCodeField, $"{substrIndex}+{fullOldPattern.Length}", SysFunc.Length(targetCodeField));
                            substrIndex = SysFunc.Concat((string)update.Escape(newPattern + fullOldPattern), substrIndex);
                            
                            update.SetFieldValue(targetCodeField, substrIndex).
                                WithOneOfTerm(targetKeyField, settingIds, targetCodeFieldType);
                        }                        
                        else
                        {
                            // In plain mode, rows matching the old pattern get every occurrence of
                            // it replaced by the new one.
                            var settingIds = GetTargetSettingIds(targetTable, targetCodeField, targetKeyField, oldPattern, false);
                            if (settingIds.IsNullOrEmpty())
                            {
                                continue;
                            }

                            update = BuildUpdateByReplaceQuery(oldPattern, newPattern, targetTableFieldData, settingIds);
                        }

                        // Runs the update built by either branch. Pairs with no matching rows
                        // never get here because of the continue statements.
                        update.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Groups matching rows by the text that starts at commonSettingPattern, up to the longest
        /// old pattern in length. It then applies the single old pattern that prefixes each group.
        /// For example, with common pattern "Forms." and longest length 10, "App.Forms.Grid.X"
        /// groups under "Forms.Grid". Keys are read as Guids here, and namespace mode is rejected.
        /// </summary>
        private void UpdateSettingsByReplaceWithCommonSettingPattern(Dictionary<string, string> settingPatternsMap,
            (TTable, string, string, ParameterTypeId) targetTableFieldData, string commonSettingPattern, int maxOldSettingPatternLength)
        {
            if (settingPatternsMap.IsNullOrEmpty())
            {
                return;
            }
         
            if (String.IsNullOrEmpty(commonSettingPattern))
            {
                throw new ArgumentNullException(nameof(commonSettingPattern));
            }
            if (_replaceNamespaces)
            {
                throw new InvalidOperationException(nameof(_replaceNamespaces));
            }

            var (targetTable, targetCodeField, targetKeyField, _)
                = targetTableFieldData;
            var dbSettingPatternsMap = new Dictionary<string, List<Guid>>();
            
            var query = SelectQueryBuilder.Create(targetTable, Database);
            var substrIndex = SysFunc.CharIndex((string)query.Escape(commonSettingPattern), targetCodeField);
            // The substring starts where the common pattern is found, so old patterns match only
            // if they begin with that pattern.
            substrIndex = SysFunc.Substr(targetCodeField, substrIndex, $"{maxOldSettingPatternLength}");

            query.AddValueField(substrIndex, string.Empty, false).
                AddField(targetKeyField).
                WithTerm(targetCodeField, OperationType.Like, query.Escape(SysFunc.PrepareOperandForLike(commonSettingPattern, false, true, true)));

            using (var reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var dbSubstr = reader.GetString(0);
                    // Rows with the same leading text share one key list, so each distinct text
                    // needs only one update.
                    if (!dbSettingPatternsMap.TryGetValue(dbSubstr, out var guids)) 
                    {
                        guids = new List<Guid>();
                        dbSettingPatternsMap[dbSubstr] = guids;
                    }

                    guids.Add(reader.GetGuid(1));
                }
            }             
                        
            foreach (var dbSettingMap in dbSettingPatternsMap)
            {
                var dbSubstr = dbSettingMap.Key;
                // SingleOrDefault throws if two old patterns prefix the same text. With no match
                // it returns the default pair, whose null key is checked next.
                var newMap = settingPatternsMap.SingleOrDefault(x => dbSubstr.StartsWith(x.Key));
                if (!Equals(newMap, default(KeyValuePair<string, string>)))
                {
                    var update = BuildUpdateByReplaceQuery(newMap.Key, newMap.Value, targetTableFieldData, dbSettingPatternsMap[dbSubstr]);
                    
                    update.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds an UPDATE that replaces oldSettingPattern with newSettingPattern inside the code
        /// field, limited to the given keys. The caller executes it.
        /// </summary>
        private UpdateQueryBuilder BuildUpdateByReplaceQuery(string oldSettingPattern, string newSettingPattern ,
            (TTable, string, string, ParameterTypeId) targetTableFieldData, IEnumerable settingIds)
        {
            var (targetTable, targetCodeField, targetKeyField, targetCodeFieldType)
                = targetTableFieldData;

            var update = UpdateQueryBuilder.Create(targetTable, Database);
            var replaceIndex = SystemFunctions.Replace(targetCodeField, (string)update.Escape(oldSettingPattern),
                (string)update.Escape(newSettingPattern));
            update.SetFieldValue(targetCodeField, replaceIndex).
                WithOneOfTerm(targetKeyField, settingIds, targetCodeFieldType);

            return update;
        }
       

        /// <summary>
        /// Returns the keys of rows whose code is at least as long as the pattern and matches it by
        /// LIKE. The isEnding flag changes how the LIKE operand is prepared, and excludedIds
        /// filters rows only when it is non-empty.
        /// </summary>
        private List<object> GetTargetSettingIds(TTable tableItem, string settingField, string keyField,
            string settingPattern, bool isEnding, IEnumerable<int> excludedIds = null)
        {
            var resultList = new List<object>(32);

            var select = SelectQueryBuilder.Create(tableItem, Database);
            select.AddField(keyField).
                WithTerm(SysFunc.Length(settingField), OperationType.GreaterThanOrEqual, settingPattern.Length).
                WithTerm(settingField, OperationType.Like, select.Escape(SysFunc.PrepareOperandForLike(settingPattern, false, true, !isEnding))).
                WithNotOneOfTermIf(!excludedIds.IsNullOrEmpty(), keyField, excludedIds);

            using (var reader = select.ExecuteReader())
            {
                if (!reader.HasRows)
                {
                    // Returns null rather than an empty list when nothing matches. Callers test
                    // with IsNullOrEmpty.
                    return null;
                }

                while (reader.Read())
                {
                    // Keys are kept as objects so both int and Guid keys can be passed back to
                    // WithOneOfTerm.
                    resultList.Add(reader.GetValue(0));
                }

                return resultList;
            }
        }

        /// <summary>
        /// Only the code and key field names go through Field. The table and parameter type pass
        /// unchanged.
        /// </summary>
        private (TTable, string, string, ParameterTypeId) QualifyTableFieldData((TTable, string, string, ParameterTypeId) tableFieldData)
        {
            return (tableFieldData.Item1, Field(tableFieldData.Item2), Field(tableFieldData.Item3), tableFieldData.Item4);
        }
    }
}
