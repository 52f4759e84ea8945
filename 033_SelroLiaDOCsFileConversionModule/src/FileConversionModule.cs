/*
 * Routes a conversion request to one of a fixed set of converters, chosen by the normalized target
 * format. The converter table is built on first use, and all converters share one
 * CombinedParametersReader and one document provider. Each ConvertCore call installs the per-call
 * parameters in that shared reader before delegating. Importers receive the prototype file, while
 * any other converter rejects a request that carries one. CanConvertCore applies the same lookup
 * and prototype rule but answers false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters.Importers;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers;
using SelroLia.DOCs.FileConversionModule.ConversionParameters;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad
{
    public class FileConversionModule : FileConversionModuleBase
    {
        /// <summary>
        /// Null until InitializeConverters runs. Several keys can map to the same converter
        /// instance.
        /// </summary>
        private Dictionary<string, IConverter> _converters;

        /// <summary>
        /// Handed to every converter, so whatever SetReader installs is what they all read.
        /// </summary>
        private readonly CombinedParametersReader _combinedParametersReader;

        private readonly ICadDocumentProvider _cadDocumentProvider;

        /// <summary>
        /// The default wiring uses CadDocumentProvider. The other constructor accepts a different
        /// provider.
        /// </summary>
        public FileConversionModule() : this(new CadDocumentProvider())
        {
        }

        public FileConversionModule(ICadDocumentProvider cadDocumentProvider)
        {
            _combinedParametersReader = new CombinedParametersReader();
            _cadDocumentProvider = cadDocumentProvider;
        }

        protected override ICollection<string> ConvertCore(string convertibleFile, string conversionFormat, string saveFolder, 
           string fileName, ICollection<ConversionParameter> conversionParameter, string prototypeFile)
        {
            InitializeConverters();
            // Must run before the converter's Convert, because converters read their settings from
            // this shared reader during conversion.
            _combinedParametersReader.SetReader(new ConversionParameterReader(conversionParameter));
            // Example: ".STP" becomes "stp", which finds the STEP converter.
            conversionFormat = NormalizeFormat(conversionFormat);
            var converter = GetConverter(convertibleFile, conversionFormat);
            if (converter == null)
            {
                throw new InvalidOperationException($"The conversion module does not support the {conversionFormat} format");
            }
            // Importers take the extra prototype argument and skip the prototype check below.
            if (converter is ITFlexImporter importer)
            {
                return importer.Convert(convertibleFile, conversionFormat, saveFolder, fileName, prototypeFile);
            }

            // Only importers accept a prototype file. For any other converter a non-empty
            // prototype is an error.
            if (!string.IsNullOrEmpty(prototypeFile))
            {
                throw new NotSupportedException(string.Format("The {0} type module does not support prototype file. Supports only grb format", converter.GetType()));
            }

            return converter.Convert(convertibleFile, conversionFormat, saveFolder, fileName);
        }

        protected override bool CanConvertCore(string convertibleFile, string conversionFormat, string prototypeFile)
        {
            InitializeConverters();
            if (_converters == null)
            {
                throw new InvalidOperationException("Converters have not initialized");
            }
            conversionFormat = NormalizeFormat(conversionFormat);
            var converter = GetConverter(convertibleFile, conversionFormat);
            if (converter == null)
            {
                return false;
            }

            // Mirrors the prototype rule in ConvertCore, so a true answer means ConvertCore will
            // not reject the request for that reason.
            if (!(converter is ITFlexImporter) && !string.IsNullOrEmpty(prototypeFile))
            {
                return false;
            }

            return true;
        }

        private IConverter GetConverter(string convertibleFile, string conversionFormat)
        {
            if (_converters == null)
            {
                throw new InvalidOperationException("Converters have not initialized");
            }
            // A grb source converted to grb always goes to ToGrbRepresentationGenerator. The
            // source extension is lowercased first, so "Part.GRB" also qualifies.
            if (Path.GetExtension(convertibleFile).ToLower().TrimStart('.').Equals("grb") && conversionFormat.Equals("grb"))
            {
                return _converters[ToGrbRepresentationGenerator.Format];
            }
            // Any other format is a plain lookup. An unknown format returns null, which the
            // callers turn into an exception or false.
            return _converters.TryGetValue(conversionFormat, out var converter) ? converter : null;
        }

        /// <summary>
        /// Lowercases the format and removes leading dots. A null format throws
        /// NullReferenceException.
        /// </summary>
        private static string NormalizeFormat(string format) 
            => format.ToLower().TrimStart('.');

        /// <summary>
        /// Builds the table once per instance; later calls return at once.
        /// </summary>
        private void InitializeConverters()
        {
            if (_converters != null)
            {
                return;
            }
            var toJpegConverter = new ToJpegConverter(_combinedParametersReader, _cadDocumentProvider);
            var toStepConverter = new ToStepConverter(_combinedParametersReader, _cadDocumentProvider);
            var toTiffConverter = new ToTiffConverter(_combinedParametersReader, _cadDocumentProvider);
            var toGltfGlbConverter = new ToGltfGlbConverter(_combinedParametersReader, _cadDocumentProvider);
            // Keys must be distinct, because a repeated key makes the collection initializer throw
            // ArgumentException before assignment, leaving _converters null. jpeg and jpg, stp and
            // step, tiff and tif, and the gltf alias each share one converter instance.
            _converters = new Dictionary<string, IConverter>
            {
                {SelroLiaCommonImporter.Format, new SelroLiaImporter(_combinedParametersReader)},
                {ToDxfConverter.Format, new ToDxfConverter(_combinedParametersReader, _cadDocumentProvider)},
                {ToBmpConverter.Format, new ToBmpConverter(_combinedParametersReader, _cadDocumentProvider)},
                {SelroLiaCadDocumentRegenerator.Format, new SelroLiaCadDocumentRegenerator(_combinedParametersReader, _cadDocumentProvider)},
                {ToGifConverter.Format, new ToGifConverter(_combinedParametersReader, _cadDocumentProvider)},
                {"jpeg", toJpegConverter},
                {"jpg", toJpegConverter},
                {ToPdfConverter.Format, new ToPdfConverter(_combinedParametersReader, _cadDocumentProvider)},
                {ToPngConverter.Format, new ToPngConverter(_combinedParametersReader, _cadDocumentProvider)},
                {"stp", toStepConverter},
                {"step", toStepConverter},
                {"tiff", toTiffConverter},
                {"tif", toTiffConverter},
                {ToACISConverter.Format, new ToACISConverter(_combinedParametersReader, _cadDocumentProvider)},
                {ToIGESConverter.Format, new ToIGESConverter(_combinedParametersReader, _cadDocumentProvider) },
                {ToJtConverter.Format, new ToJtConverter(_combinedParametersReader, _cadDocumentProvider) },
                {ToPrcConverter.Format, new ToPrcConverter(_combinedParametersReader, _cadDocumentProvider) },
                {ToDwgConverter.Format, new ToDwgConverter(_combinedParametersReader, _cadDocumentProvider) },
                {ToDxbConverter.Format, new ToDxbConverter(_combinedParametersReader, _cadDocumentProvider) },
                {ToGltfGlbConverter.Format, toGltfGlbConverter },
                {"gltf", toGltfGlbConverter },
                {To3dPdfConverter.Format, new To3dPdfConverter(_combinedParametersReader, _cadDocumentProvider) },
                {ToSTLConverter.Format, new ToSTLConverter(_combinedParametersReader, _cadDocumentProvider) },
                {ToGrbRepresentationGenerator.Format, new ToGrbRepresentationGenerator(_combinedParametersReader,_cadDocumentProvider) },
            };
        }

        public override bool EnablePdmFramework => true;
    }
}
