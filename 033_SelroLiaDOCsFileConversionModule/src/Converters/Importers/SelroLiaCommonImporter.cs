/*
 * Converts a 3D model file into this CAD's document format by importing it into a new blank or
 * prototype-based document and saving that document under a computed name. Convert creates the
 * document and calls Initialize, which copies settings from _parametersReader onto the import
 * object. It then runs the import and calls EnableUpdateGeometryOrSeparateDocument, which
 * post-processes the single imported operation. Finally it saves and closes the document. Most
 * setting keys are the import's own property names taken with nameof. Newer import properties are
 * set only behind guards: a swallowed try block for the CAD 18 group and a reflection check for
 * the annotation group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters.Importers
{
    internal class SelroLiaCommonImporter : ConverterBase, ITFlexImporter
    {
        #region Константы

        /// <summary>
        /// Extension exposed to callers; Convert itself builds the saved file's extension from its
        /// format argument, not from this field.
        /// </summary>
        public static readonly string Format = "grb";

        /// <summary>
        /// Keys written with nameof always equal the import property they feed, so renaming such a
        /// property also renames the setting key that is read.
        /// </summary>
        private const string _addBodyRecordsInProductStructure = nameof(SelroLia.Model.ImportFrom3dCommon.AddBodyRecordsInProductStructure);
        /// <summary>
        /// Literal keys are used where the setting name differs from the property it feeds, e.g.
        /// this key sets CheckImportGeomerty.
        /// </summary>
        private const string _checkImportGeometry = "CheckImportGeometry";
        private const string _importAnnotations = "ImportAnnotations";
        private const string _importHideBodies = nameof(SelroLia.Model.ImportFrom3dCommon.ImportHideBodies);
        private const string _importMeshBodies = nameof(SelroLia.Model.ImportFrom3dCommon.ImportMeshBodies);
        private const string _importOnlyFromActiveFilter = nameof(SelroLia.Model.ImportFrom3dCommon.ImportOnlyFromActiveFilter);
        private const string _importSheetBodies = nameof(SelroLia.Model.ImportFrom3dCommon.ImportSheetBodies);
        private const string _importSolidBodies = nameof(SelroLia.Model.ImportFrom3dCommon.ImportSolidBodies);
        private const string _importWireBodies = nameof(SelroLia.Model.ImportFrom3dCommon.ImportWireBodies);
        private const string _sewing = nameof(SelroLia.Model.ImportFrom3dCommon.Sewing);
        private const string _updateProductStructure = nameof(SelroLia.Model.ImportFrom3dCommon.UpdateProductStructure);
        private const string _sewTolerance = nameof(SelroLia.Model.ImportFrom3dCommon.SewTolerance);

        //Новые параметры 
        private const string _createAccurateEdges = nameof(SelroLia.Model.ImportFrom3dCommon.CreateAccurateEdges);
        private const string _heal = nameof(SelroLia.Model.ImportFrom3dCommon.Heal);
        /// <summary>
        /// These two keys do not feed the import object; they are read after the import to choose
        /// post-processing.
        /// </summary>
        private const string _updateGeometry = "UpdateGeometry";
        private const string _separationDocument = "SeparationDocument";
        private const string _simplifyGeometry = nameof(SelroLia.Model.ImportFrom3dCommon.SimplifyGeometry);

        //CAD 17.0
        private const string _importLayers = nameof(SelroLia.Model.ImportFrom3dCommon.ImportLayers);
        /// <summary>
        /// Stored as an integer and cast straight to ImportFrom3dMode in Initialize.
        /// </summary>
        private const string _modelImportType = "ImportType";

        //CAD 18.0
        private const string _importThreads = nameof(SelroLia.Model.ImportFrom3dCommon.ImportThreads);
        private const string _importCoordinateSystems = nameof(SelroLia.Model.ImportFrom3dCommon.ImportCoordinateSystems);
        private const string _importPlanes = nameof(SelroLia.Model.ImportFrom3dCommon.ImportPlanes);
        private const string _createAssociativeLinks = nameof(SelroLia.Model.ImportFrom3dCommon.CreateAssociativeLinks);

        #region Предопределение параметров аннотации

        //CAD 18.0
        private const string _defaultAnnotationFontName = "AnnotationFontName";
        private const string _overrideAnnotationFont = nameof(SelroLia.Model.ImportFrom3dCommon.OverrideAnnotationFont);
        private const string _recognizeAnnotation = nameof(SelroLia.Model.ImportFrom3dCommon.RecognizeAnnotation);

        #endregion

        #endregion

        /// <summary>
        /// All settings below are read through _parametersReader, which comes from this reader.
        /// </summary>
        public SelroLiaCommonImporter(CombinedParametersReader parametersReader)
            : base(parametersReader)
        {
        }

        public override ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName)
        {
            // Passing null makes the overload below create a blank document instead of opening a
            // prototype.
            return Convert(convertibleFile, format, saveFolder, fileName, null);
        }

        public ICollection<string> Convert(
            string convertibleFile,
            string format,
            string saveFolder,
            string fileName,
            string prototypeFile)
        {
            // A null or empty prototypeFile gives a new blank document; otherwise the named file
            // is opened as the starting document that the import fills.
            var prototype = string.IsNullOrEmpty(prototypeFile) ? Application.NewDocument(true, false) : Application.NewDocument(prototypeFile, false);
            var import = new SelroLia.Model.ImportFrom3dCommon(prototype);

            // Settings must be applied before Import runs, or the import would use the object's
            // defaults.
            Initialize(import);

            // Import returns false rather than throwing on failure; the prototype document is closed
            // before this exception is raised.
            if (!import.Import(convertibleFile))
            {
                prototype.Close();
                throw new InvalidOperationException($"Error opening {convertibleFile}");
            }

            // The extension comes from the format argument, so a name "part" with format "grb"
            // saves to saveFolder/part.grb.
            fileName = CreateName(convertibleFile, fileName);
            var savePath = Path.Combine(saveFolder, fileName + "." + format);

            // Post-processing runs before SaveAs so that its changes are included in the saved
            // file.
            EnableUpdateGeometryOrSeparateDocument(prototype);

            // The finally block closes the document even when SaveAs throws, and the exception
            // still reaches the caller.
            try
            {
                prototype.SaveAs(savePath);
            }
            finally
            {
                prototype.Close();
            }

            return new[]
            {
                savePath
            };
        }

        private void Initialize(SelroLia.Model.ImportFrom3dCommon import)
        {
            import.AddBodyRecordsInProductStructure = _parametersReader.GetBoolSetting(_addBodyRecordsInProductStructure);
            import.CheckImportGeomerty = _parametersReader.GetBoolSetting(_checkImportGeometry);
            import.ImportAnotations = _parametersReader.GetBoolSetting(_importAnnotations);
            import.ImportHideBodies = _parametersReader.GetBoolSetting(_importHideBodies);
            import.ImportMeshBodies = _parametersReader.GetBoolSetting(_importMeshBodies);
            import.ImportOnlyFromActiveFilter = _parametersReader.GetBoolSetting(_importOnlyFromActiveFilter);
            import.ImportSheetBodies = _parametersReader.GetBoolSetting(_importSheetBodies);
            import.ImportSolidBodies = _parametersReader.GetBoolSetting(_importSolidBodies);
            import.ImportWireBodies = _parametersReader.GetBoolSetting(_importWireBodies);
            import.Sewing = _parametersReader.GetBoolSetting(_sewing);
            import.UpdateProductStructure = _parametersReader.GetBoolSetting(_updateProductStructure);
            import.SewTolerance = _parametersReader.GetDoubleSetting(_sewTolerance);

            // CAD 17.0
            import.SimplifyGeometry = _parametersReader.GetBoolSetting(_simplifyGeometry);
            import.ImportLayers = _parametersReader.GetBoolSetting(_importLayers);
            import.Mode = (SelroLia.Model.ImportFrom3dMode)_parametersReader.GetInt32Setting(_modelImportType);

            // Any exception while setting the CAD 18 properties is discarded, so the annotation
            // and option settings below are still applied.
            try
            {
                // CAD 18.0
                InitializeCAD18Parameters(import);
            }
            catch { }

            // SetAnnotationProperties is called only when the loaded import type actually has the
            // annotation properties.
            if (CheckExistsAnnotationProperties())
            {
                SetAnnotationProperties(import);
            }

            // The integer is applied only when it is a defined member of ImportFrom3dOption; any
            // other value leaves the import's own default in place.
            if (Enum.IsDefined(typeof(SelroLia.Model.ImportFrom3dOption), _parametersReader.GetInt32Setting(_createAccurateEdges)))
            {
                import.CreateAccurateEdges = (SelroLia.Model.ImportFrom3dOption)_parametersReader.GetInt32Setting(_createAccurateEdges);
            }

            // Same guard as for CreateAccurateEdges: an undefined integer leaves Heal unchanged.
            if (Enum.IsDefined(typeof(SelroLia.Model.ImportFrom3dOption), _parametersReader.GetInt32Setting(_heal)))
            {
                import.Heal = (SelroLia.Model.ImportFrom3dOption)_parametersReader.GetInt32Setting(_heal);
            }
        }

        /// <summary>
        /// Инициализация параметров актуальных для версии, выпущенной после 18.0 и старше.
        /// </summary>
        /// <param name="import">Конвертер</param>
        private void InitializeCAD18Parameters(SelroLia.Model.ImportFrom3dCommon import)
        {
            import.ImportThreads = _parametersReader.GetBoolSetting(_importThreads);
            import.ImportCoordinateSystems = _parametersReader.GetBoolSetting(_importCoordinateSystems);
            import.ImportPlanes = _parametersReader.GetBoolSetting(_importPlanes);
            import.CreateAssociativeLinks = _parametersReader.GetBoolSetting(_createAssociativeLinks);
        }
        
        /// <summary>
        /// NoInlining keeps the annotation property accesses in a method of their own, so they are
        /// resolved only when it is called, which happens after the reflection check has passed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetAnnotationProperties(SelroLia.Model.ImportFrom3dCommon import)
        {
            import.DefaultAnnotationFontName = _parametersReader.GetStringSetting(_defaultAnnotationFontName) ?? String.Empty;
            import.OverrideAnnotationFont = _parametersReader.GetBoolSetting(_overrideAnnotationFont);
            import.RecognizeAnnotation = _parametersReader.GetBoolSetting(_recognizeAnnotation);
        }

        /// <summary>
        /// Проверка поддержки импортом параметров аннотаций.
        /// </summary>
        /// <returns>Поддержка/неподдержка</returns>
        private static bool CheckExistsAnnotationProperties()
        {
            // A null result from GetProperty means the running library lacks the annotation
            // properties.
            return typeof(SelroLia.Model.ImportFrom3dCommon).GetProperty("DefaultAnnotationFontName") != null;
        }

        /// <summary>
        /// Optionally marks the imported geometry to be refreshed from its source (SaveGeometry
        /// off) and/or builds simplification and separation operations on it.
        /// </summary>
        private void EnableUpdateGeometryOrSeparateDocument(SelroLia.Model.Document document)
        {
            var updateGeometry = _parametersReader.GetBoolSetting(_updateGeometry);
            var separationDocument = _parametersReader.GetBoolSetting(_separationDocument);

            // With both settings off the document is left untouched and no change block is opened.
            if (!updateGeometry && !separationDocument)
            {
                return;
            }

            var operation3Ds = SelroLia.Model.Model3D.Document3D.GetOperations(document)
                .Where(p => p.GroupType == SelroLia.Model.ObjectType.ModelImportedOper)
                .ToList();

            // Zero or several imported-model operations leave the document unchanged; only exactly
            // one is post-processed.
            if (operation3Ds.Count != 1)
            {
                return;
            }

            // Both early returns come before BeginChanges, so every opened change block reaches
            // the EndChanges call at the end.
            document.BeginChanges("Внешняя модель");

            SelroLia.Model.Model3D.ImportedOperation importedOperation = (SelroLia.Model.Model3D.ImportedOperation)operation3Ds[0];

            if (updateGeometry)
            {
                // With SaveGeometry off, the imported operation does not store its geometry in the
                // document.
                importedOperation.SaveGeometry = false;
            }

            if (separationDocument)
            {
                // A simplification is built on the imported operation and regenerated first,
                // because the separation below takes it as its source.
                SelroLia.Model.Model3D.Simplification simplification = new SelroLia.Model.Model3D.Simplification(document);
                simplification.Operation = importedOperation;
                simplification.Regenerate(false);

                SelroLia.Model.Model3D.Separation separation = new SelroLia.Model.Model3D.Separation(document);
                separation.Source = importedOperation;
                separation.Source = simplification;
                separation.Regenerate(false);

                // When the separation produces exactly one solid it is deleted, leaving the
                // simplification as the result; two or more solids keep the separation.
                if (separation.Geometry.Solid.Length == 1)
                {
                    document.DeleteObjects(new SelroLia.Model.ObjectArray()
                    {
                        separation
                    }, new SelroLia.Model.DeleteOptions());
                }
            }

            // Closes the change block opened above, after all edits on the imported operation.
            document.EndChanges();
        }


    }
}
