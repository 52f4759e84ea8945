/*
 * Reads typed settings from a collection of conversion parameters that the caller supplies. Every
 * typed getter goes through one generic lookup. That lookup takes the first parameter whose Name
 * or FieldName matches the requested name, ignoring case, and casts its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.FileConversionModule.ConversionParameters
{
    public class ConversionParameterReader : IConversionParametersReader
    {
        private readonly ICollection<ConversionParameter> _conversionParameters;

        public ConversionParameterReader(ICollection<ConversionParameter> conversionParameters)
        {
            _conversionParameters = conversionParameters;
        }

        public bool TryGetBoolSetting(string parameterName, out bool value)
        {
            return TryGetConversionParameter(parameterName, out value);
        }

        public bool TryGetDoubleSetting(string parameterName, out double value)
        {
            return TryGetConversionParameter(parameterName, out value);
        }

        public bool TryGetInt32Setting(string parameterName, out int value)
        {
            return TryGetConversionParameter(parameterName, out value);
        }

        public bool TryGetStringSetting(string parameterName, out string value)
        {
            // A missing parameter and a stored null both yield an empty string, but only the
            // missing one returns false.
            var res = TryGetConversionParameter(parameterName, out string valueObj);
            value = valueObj ?? string.Empty;
            return res;
        }

        private bool TryGetConversionParameter<T>(string parameterName, out T value)
        {
            // When names repeat, the first match wins. parameterName must not be null, because
            // Equals is called on it.
            var conversionParameter = _conversionParameters.FirstOrDefault(p => parameterName.Equals(p.Name, StringComparison.InvariantCultureIgnoreCase) ||
                                         parameterName.Equals(p.FieldName, StringComparison.InvariantCultureIgnoreCase));
            if (conversionParameter != null)
            {
                // This is an unboxing cast, so the value must already be exactly T. A boxed int
                // requested as double throws InvalidCastException.
                value = (T)conversionParameter.Value;
                return true;
            }

            value = default;
            return false;
        }
    }
}
