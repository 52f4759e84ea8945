/*
 * Builds change-log entries by comparing previous and updated parameter values and keeping one
 * LogParameterUpdatedValueXML for each changed parameter. Each public diff walks only the updated
 * list, matches each entry to its previous counterpart by ParameterId and hands the pair to a
 * GetUpdateDiff overload, which returns null when nothing changed. A parameter with no previous
 * counterpart is compared against a placeholder with an empty value. A parameter found only in the
 * previous list gets no entry. GetSystemDatesDiff compares two nullable dates on their own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.Data;

using DatabaseParameterValue = SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database.ParameterValue;
using DataParameter = SelroLia.DOCs.Data.Parameter;

namespace SelroLia.DOCs.DatabaseObjects.Logging;

internal static class ParametersDiff
{
    /// <summary>
    /// Types whose content is never written to the log; only the type name tagged "(previous)" and
    /// "(new)" is recorded for them.
    /// </summary>
    private static readonly List<ParameterTypeId> _typesWithoutStoringValues = new()
    {
        ParameterTypeId.Image,
        ParameterTypeId.Document,
        ParameterTypeId.Array,
    };

    public static ICollection<LogParameterUpdatedValueXML> GetDiff(List<DatabaseParameterValue> prevParameters,
        List<DatabaseParameterValue> updatedParameters)
    {
        List<LogParameterUpdatedValueXML> resultDiff = new();

        foreach (DatabaseParameterValue updatedParameter in updatedParameters)
        {
            // SingleOrDefault throws if the previous list holds the same ParameterId twice and
            // gives null when it is absent.
            DatabaseParameterValue prevParameter =
                prevParameters.SingleOrDefault(p => p.ParameterId == updatedParameter.ParameterId);

            LogParameterUpdatedValueXML xmlDiff = GetUpdateDiff(prevParameter, updatedParameter);
            if (xmlDiff != null)
            {
                resultDiff.Add(xmlDiff);
            }
        }

        return resultDiff;
    }

    public static ICollection<LogParameterUpdatedValueXML> GetParametersDiff(DataLogParameterGroup parameterGroup,
        List<DataParameter> prevParameters,
        List<DataParameter> updatedParameters)
    {
        List<LogParameterUpdatedValueXML> resultDiff = new();
        // ToDictionary throws on a duplicate ParameterId in the previous list.
        Dictionary<int, DataParameter>
            prevParametersDictionary = prevParameters.ToDictionary(key => key.ParameterId, value => value);

        List<int> prevParametersIds = prevParameters.Select(parameter => parameter.ParameterId).ToList();

        List<int> updatedParametersIds = updatedParameters.Select(parameter => parameter.ParameterId).ToList();

        // One cache call covers the ids of both lists, and Distinct drops ids that appear in both.
        ParameterInfoCollection parametersInfo = ParameterInfoCache
            .GetParameters(prevParametersIds.Concat(updatedParametersIds).Distinct().ToList());

        foreach (DataParameter updatedParameter in updatedParameters)
        {
            DataParameter prevParameter = null;

            if (prevParametersDictionary.TryGetValue(updatedParameter.ParameterId, out DataParameter value))
            {
                prevParameter = value;
            }

            ParameterInfo parameterInfo = parametersInfo.Find(updatedParameter.ParameterId);

            LogParameterUpdatedValueXML xmlDiff = GetUpdateDiff(prevParameter,
                updatedParameter,
                parameterInfo,
                parameterGroup);

            if (xmlDiff != null)
            {
                resultDiff.Add(xmlDiff);
            }
        }

        return resultDiff;
    }

    public static LogParameterUpdatedValueXML GetSystemDatesDiff(DateTime? prevDate,
        DateTime? updatedDate,
        string tableName,
        string fieldName,
        string name)
    {
        // Only the date part, as a short date in the current culture, is compared, so a time-only
        // change gives no entry; null becomes an empty string, so null to a date logs an empty
        // previous value.
        string valueStr
            = updatedDate == null ? string.Empty : updatedDate.Value.Date.ToString("d", CultureInfo.CurrentCulture);

        string prevValueStr
            = prevDate == null ? string.Empty : prevDate.Value.Date.ToString("d", CultureInfo.CurrentCulture);

        if (valueStr == prevValueStr)
        {
            return null;
        }

        // Id 0 and Guid.Empty are used because these dates are not tied to a parameter.
        return new LogParameterUpdatedValueXML(tableName, fieldName, 0, Guid.Empty, name, valueStr, prevValueStr);
    }

    private static LogParameterUpdatedValueXML GetUpdateDiff(DatabaseParameterValue prevParameter,
        DatabaseParameterValue newParameter)
    {
        // The placeholder copies the new parameter's metadata with an empty Value, so a new
        // parameter is logged as a change from empty.
        prevParameter ??= new DatabaseParameterValue(newParameter.ParameterId,
            newParameter.Guid,
            newParameter.ParameterType,
            newParameter.Name,
            "",
            newParameter.DefaultValue,
            newParameter.TableName,
            newParameter.FieldName);

        if (prevParameter.Value == newParameter.Value)
        {
            return null;
        }

        return new LogParameterUpdatedValueXML(prevParameter.TableName,
            prevParameter.FieldName,
            prevParameter.ParameterId,
            prevParameter.Guid,
            prevParameter.Name,
            newParameter.Value,
            prevParameter.Value);
    }

    private static LogParameterUpdatedValueXML GetUpdateDiff(DataParameter prevParameter,
        DataParameter newParameter,
        ParameterInfo parameterInfo,
        DataLogParameterGroup parameterGroup)
    {
        // A parameter whose cached key id is zero or negative is never logged.
        if (parameterInfo.Key.Id <= 0)
        {
            return null;
        }

        prevParameter ??= new DataParameter()
        {
            Value = "",
        };

        if (prevParameter.Value == newParameter.Value)
        {
            return null;
        }

        string prevValueStr;
        string newValueStr;
        // For these types both strings always differ, so any raw change produces an entry without
        // exposing the values.
        if (_typesWithoutStoringValues.Contains(parameterInfo.RealParameterType))
        {
            string templateTypeName = parameterInfo.RealParameterType.EnumToString();
            prevValueStr = templateTypeName + " (previous)";
            newValueStr = templateTypeName + " (new)";
        }
        else
        {
            prevValueStr = ObjectToStringConverter.Convert(prevParameter.Value);
            newValueStr = ObjectToStringConverter.Convert(newParameter.Value);
        }

        // Raw values that differ but convert to the same text produce no entry.
        if (prevValueStr == newValueStr)
        {
            return null;
        }

        // Single throws unless the group holds exactly one parameter with this id; the table name
        // comes from the group, while field, id, guid and caption come from the cached info.
        return new LogParameterUpdatedValueXML(parameterGroup.Parameters
                .Single(p => p.Id == parameterInfo.Key.Id)
                .TableName,
            parameterInfo.FieldName,
            parameterInfo.Key.Id,
            parameterInfo.Key.Guid,
            parameterInfo.Caption,
            newValueStr,
            prevValueStr);
    }
}
