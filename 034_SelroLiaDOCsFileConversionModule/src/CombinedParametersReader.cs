/*
 * Reads typed settings through an optional reader. Each getter returns a default value (empty
 * string, 0, false or 0.0) when no reader is set or the reader reports that the setting is
 * missing.
 */
using SelroLia.DOCs.FileConversionModule.ConversionParameters;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.FileConversionModule.SelroLiaCadBase
{
    public class CombinedParametersReader
    {
        private IConversionParametersReader _conversionParametersReader;

        /// <summary>
        /// The reader can be replaced or set to null at any time, and later calls use the current
        /// value.
        /// </summary>
        public void SetReader(IConversionParametersReader conversionParametersReader)
        {
            _conversionParametersReader = conversionParametersReader;
        }

        public string GetStringSetting(string parameterName)
        {
            return _conversionParametersReader != null && _conversionParametersReader.TryGetStringSetting(parameterName, out string result) ? result : string.Empty;
        }

        public int GetInt32Setting(string parameterName)
        {
            return _conversionParametersReader != null && _conversionParametersReader.TryGetInt32Setting(parameterName, out var result) ? result : 0;
        }
        
        public bool GetBoolSetting(string parameterName)
        {
            // True only when the reader has the setting and its value is true.
            return _conversionParametersReader != null && _conversionParametersReader.TryGetBoolSetting(parameterName, out var result) && result;
        }
        
        public double GetDoubleSetting(string parameterName)
        {
            return _conversionParametersReader != null && _conversionParametersReader.TryGetDoubleSetting(parameterName, out var result) ? result : 0;
        }
    }
}
