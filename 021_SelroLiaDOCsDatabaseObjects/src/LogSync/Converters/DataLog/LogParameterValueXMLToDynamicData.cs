using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Logging;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog
{
    /// <summary>
    /// Turns a parameter value of the data log back into the value of the parameter. The log
    /// keeps the value as text (ObjectToStringConverter: "null" for no value, numbers and dates
    /// in the invariant culture), which is parsed by the parameter's type; a text that does not
    /// parse, and binary values (logged by their length only), give no value.
    /// </summary>
    internal static class LogParameterValueXMLToDynamicData
    {
        private const string NullText = "null";

        public static DynamicData ConvertToDynamicData(LogParameterValueXML logParameterValueXml, ParameterInfo parameterInfo)
        {
            if (logParameterValueXml == null)
                throw new ArgumentNullException(nameof(logParameterValueXml));
            if (parameterInfo == null)
                throw new ArgumentNullException(nameof(parameterInfo));

            string value = logParameterValueXml.Value;
            if (value == null || value == NullText)
                return null;

            return parameterInfo.ParameterType.GetDynamicDataFromString(value);
        }
    }
}
