/*
 * Defines a disposable file converter and an extended variant of it. A module is initialized with
 * a registry key name, and CanConvert says whether a file can go to a given format. Convert takes
 * the source file, save folder, file name and parameters and returns a collection of strings. The
 * extended interface adds Initialize overloads that take a registry path or a version range plus
 * an integration rule Guid.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.FileConversionModule.ConversionParameters;

namespace SelroLia.DOCs.FileConversionModule
{
    public interface IFileConversionModule : IDisposable
    {
        bool EnablePdmFramework { get; }

        ICollection<string> Convert(string convertibleFile, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameters);

        ICollection<string> Convert(string convertibleFile, string conversionFormat, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameters);
        
        bool CanConvert(string convertibleFile, string conversionFormat);

        void Initialize(string docsClientRegistryKeyName);
    }

    public interface ITFlexCadConversionModule : IFileConversionModule
    {
        void Initialize(
            string docsClientRegistryKeyName,
            string pathToRegistry,
            Guid integrationRule);

        void Initialize(
            string docsClientRegistryKeyName,
            string versionFrom,
            string versionTo,
            Guid integrationRule);

        /// <summary>
        /// Same as the five-argument Convert, with a prototype file path added.
        /// </summary>
        ICollection<string> Convert(string convertibleFile, string conversionFormat, string saveFolder, string fileName, ICollection<ConversionParameter> conversionParameters, string prototypeFile);

        bool CanConvert(string convertibleFile, string conversionFormat, string prototypeFile);
    }
}
