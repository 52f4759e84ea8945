using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.ServerSetup.Actions
{
/// <summary>
/// Shared helpers for rewriting the stored settings data of one interface.
/// </summary>
internal static class UpdateSettingHelper
{
    /// <summary>
            /// Заменяет строку <paramref name="original"/> на строку <paramref name="replace"/> в таблице "Settings".
            /// Объекты для замены будут выбраны при условии, что поле "Interface" равно <paramref name="interfaceId"/>.
            /// </summary>
            /// <param name="database">Абстракция над соединением к БД.</param>
            /// <param name="interfaceId">Id страницы из таблицы "SettingParameterNames", которым управляет настройка.</param>
            /// <param name="original">Строка, которую требуется заменить в объектах.</param>
            /// <param name="replace">Строка на которую требуется заменить.</param>
            /// <param name="required">Строка, при наличии которой в объекте replace не осуществляется.</param>
    internal static void ReplaceSubstringInSettingsData(
        DatabaseGateway database,
        int interfaceId,
        string original,
        string replace,
        string required = null)
    {
        // Wraps the single pair in an array so both overloads share one code path.
        ReplaceSubstringsInSettingsData(database, interfaceId, new[] { (original, replace) }, required);
    }

    internal static void ReplaceSubstringsInSettingsData(
        DatabaseGateway database,
        int interfaceId,
        (string original, string replace)[] substrings,
        string required = null)
    {
        // выбираем из БД все объекты Settings для указанного интерфейса
        var selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.Settings, database);
        selectQueryBuilder
            .AddFields(Settings.Guid, Settings.Data)
            .WithTerm(Settings.InterfaceID, OperationType.Equal, selectQueryBuilder.Escape(interfaceId));

        var source = selectQueryBuilder.ExecuteDictionary<Guid, string>();

        Dictionary<Guid, string> newSettingsData = new Dictionary<Guid, string>();

        foreach (var item in source)
        {
            string oldSettingsDataText = item.Value;

            if (string.IsNullOrEmpty(oldSettingsDataText))
                continue;
            // A non-empty required string marks data as already converted, which lets the step be
            // repeated without applying it twice.
            if (!string.IsNullOrEmpty(required) && oldSettingsDataText.Contains(required))
                continue;

            foreach (var (original, replace) in substrings)
            {
                // An empty original with a non-empty replace still reaches Replace, which throws
                // on an empty search string.
                if (!string.IsNullOrEmpty(original) || !string.IsNullOrEmpty(replace))
                    oldSettingsDataText = oldSettingsDataText.Replace(original, replace);
            }

            // Rows are rewritten even when no replacement matched, so every non-empty row of the
            // interface is updated.
            newSettingsData[item.Key] = oldSettingsDataText;
        }

        foreach (var item in newSettingsData)
        {
            UpdateQueryBuilder updateQuery = UpdateQueryBuilder.Create(SystemTables.Settings, database);
            ((FieldValuesQueryBuilder)updateQuery)
                .SetFieldValue(Settings.Data, updateQuery.Escape(item.Value))
                .WithTerm(Settings.Guid, OperationType.Equal, updateQuery.Escape(item.Key))
                .ExecuteNonQuery();
        }
    }

    internal static int GetInterfaceId(DatabaseGateway database, SettingParameterNameType type, string name)
    {
        SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.SettingParameterNames, database);
        selectQueryBuilder
            .AddField(SettingParameterNames.PK)
            .WithTerm(SettingParameterNames.Name, OperationType.Equal, selectQueryBuilder.Escape(name, 255))
            .WithTerm(SettingParameterNames.Type, OperationType.Equal, (int)type);

        var ids = selectQueryBuilder.ExecuteList<int>();
        // Zero or more than one match returns -1, so callers cannot tell a missing name from a
        // duplicated one.
        if (ids.Count == 1)
            return ids[0];
        else
            return -1;
    }
}
}
