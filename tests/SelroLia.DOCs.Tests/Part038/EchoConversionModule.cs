/*
 * A minimal conversion module that accepts only "txt". For each conversion it writes one line per
 * received parameter, naming the type of the parameter's value, so a test can see how the worker
 * typed each option before handing it over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.FileConversionModule;
using SelroLia.DOCs.FileConversionModule.ConversionParameters;

namespace SelroLia.DOCs.Tests.Part038
{
    /// <summary>
    /// The module the worker finds when ModulePath is this test assembly: converts to "txt" only,
    /// writing the received parameters with their types.
    /// </summary>
    public class EchoConversionModule : IFileConversionModule
    {
        public bool EnablePdmFramework => false;

        /// <summary>
        /// Any format other than "txt" is refused, which is how the worker test triggers its error
        /// response.
        /// </summary>
        public bool CanConvert(string convertibleFile, string conversionFormat) => conversionFormat == "txt";

        /// <summary>
        /// The overload without a format converts to "txt".
        /// </summary>
        public ICollection<string> Convert(string convertibleFile, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameters)
            => Convert(convertibleFile, "txt", saveFolder, fileName, conversionParameters);

        public ICollection<string> Convert(string convertibleFile, string conversionFormat, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameters)
        {
            // With saveFolder F, fileName "result" and format "txt" this gives F/result.txt, the
            // path the worker test expects back.
            var path = Path.Combine(saveFolder, fileName + "." + conversionFormat);
            File.WriteAllLines(path, conversionParameters.Select(p => $"{p.Name}={p.Value} ({p.Value.GetType().Name})"));
            return new[] { path };
        }

        /// <summary>
        /// Needs no client settings, so it does nothing here and in Dispose.
        /// </summary>
        public void Initialize(string docsClientRegistryKeyName)
        {
        }

        public void Dispose()
        {
        }
    }
}
