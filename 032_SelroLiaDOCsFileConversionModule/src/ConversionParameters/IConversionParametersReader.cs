/*
 * Declares typed lookups of conversion settings by name. Each reports whether the setting was
 * found and passes its value out.
 */
namespace SelroLia.DOCs.FileConversionModule.ConversionParameters
{
    public interface IConversionParametersReader
    {
        bool TryGetBoolSetting(string parameterName, out bool value);
        bool TryGetDoubleSetting(string parameterName, out double value);
        bool TryGetInt32Setting(string parameterName, out int value);
        bool TryGetStringSetting(string parameterName, out string value);
    }
}
