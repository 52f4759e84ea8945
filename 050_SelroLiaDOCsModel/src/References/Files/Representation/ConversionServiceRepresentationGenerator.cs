/*
 * Queues conversion tasks that produce secondary representations for a set of master files. Every
 * file is first checked to be a master file; then, for each file, the code picks the typical
 * representations marked for auto-generation, enabled and having export parameters. It derives
 * each output name and drops any whose existing secondary file is checked out, then adds one task
 * group per file that has tasks left. The queue reference and conversion module are created lazily
 * on the first file that needs them and reused for later files. throwException decides whether a
 * checked-out master or secondary file throws or is silently skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Model.References.ConversionTaskQueue;
using SelroLia.DOCs.Model.References.ConversionTaskQueue.ConversionFormat;
using SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.References.Files.Representation
{
    internal static class ConversionServiceRepresentationGenerator
    {
        public static void Generate(ICollection<FileObject> masterFiles, bool throwException)
        {
            // The whole collection is validated before the loop, so a non-master file anywhere
            // fails the call before any task group is added.
            ValidateMasterFiles(masterFiles);

            // Both stay null until a file actually yields tasks; they are then built from that
            // file's connection and shared by all later files.
            ConversionTaskQueueReference conversionQueueReference = null;
            SelroLiaCadConversionModuleReferenceObject selroliaCadConversionModule = null;

            foreach (var masterFile in masterFiles)
            {
                // With throwException set, this throws after earlier files' task groups have
                // already been added.
                if (masterFile.IsCheckedOut)
                {
                    if (throwException)
                    {
                        throw new InvalidOperationException($"Мастер-файл '{masterFile}' взят на редактирование.");
                    }

                    continue;
                }

                // Only representations with auto-generation on, export parameters present and
                // Disable off are candidates; an empty result skips the file.
                var generationRepresentation = masterFile
                    .GetTypicalRepresentations()
                    .Where(
                        s =>
                            s.AutoGenerationRepresentation &&
                            s.FileExportParameters != null &&
                            !s.Disable)
                    .ToArray();

                if (generationRepresentation.Length == 0)
                {
                    continue;
                }

                // GetDirectoryName gives null for a root or null path; the empty string lets
                // Path.Combine later yield just the file name.
                var directory = Path.GetDirectoryName(masterFile.LocalPath) ?? string.Empty;
                var fileName = Path.GetFileNameWithoutExtension(masterFile.LocalPath);

                // Keys use default case-sensitive string equality, so CheckSecondaryFile only
                // matches a path spelled exactly the same; two secondary files with the same
                // LocalPath would make ToDictionary throw.
                var secondaryFilesByPath = masterFile.GetSecondaryFileRepresentations().ToDictionary(
                    k => k.LocalPath,
                    v => v);

                // Each task is a tuple of export parameters, output name and representation Guid.
                // For example, "C:\Docs\part.grb" with code "A1" and format "pdf" gives name
                // "part_A1", checked against "C:\Docs\part_A1.pdf".
                var tasks = generationRepresentation
                    .Where(s => s.FileExportParameters != null)
                    .Select(
                        s => (s.FileExportParameters, 
                            fileName: GenerateOutputFileName(fileName, s.PresentationCode.Value), 
                            s.Guid))
                    .Where(s => CheckSecondaryFile(
                        s, 
                        directory, 
                        secondaryFilesByPath, 
                        throwException))
                    .ToList();

                // Every candidate was rejected because of a checked-out secondary file, so no
                // group is created for this master.
                if (tasks.Count == 0)
                {
                    continue;
                }

                if (conversionQueueReference is null)
                {
                    conversionQueueReference = new ConversionTaskQueueReference(masterFile.Reference.Connection);
                }

                if (selroliaCadConversionModule is null)
                {
                    selroliaCadConversionModule =
                            GetConversionModule(masterFile.Reference.Connection);
                }

                var groupName = GenerateGroupName(masterFile);
                // The group is parented to the master file's Parent.
                var taskGroup = conversionQueueReference.AddTaskGroup(
                    groupName,
                    masterFile.Parent,
                    null);

                taskGroup.AddSecondaryRepresentationTasks(
                    selroliaCadConversionModule,
                    masterFile,
                    tasks,
                    true);
            }
        }

        private static void ValidateMasterFiles(ICollection<FileObject> masterFiles)
        {
            foreach (var masterFile in masterFiles)
            {
                if (masterFile.RepresentationType != RepresentationType.MasterFile)
                {
                    throw new InvalidOperationException($"Файл '{masterFile}' не является мастер файлом.");
                }
            }
        }

        /// <summary>
        /// Returns true when no secondary file exists at the target path, or when one exists and is
        /// not checked out. Returns false, or throws when throwException is set, if that file is
        /// checked out.
        /// </summary>
        private static bool CheckSecondaryFile(
            (ConversionFormatReferenceObject, string fileName, Guid)
                secondaryRepresentation,
            string directory,
            Dictionary<string, FileObject> secondaryFilesByPath,
            bool throwException)
        {
            // The path is the master's directory plus the output name plus the export format as
            // extension; it must equal a secondary file's LocalPath exactly to be found.
            var secondaryFilePath = Path.Combine(
                directory,
                $"{secondaryRepresentation.fileName}.{secondaryRepresentation.Item1.Format}");

            if (!secondaryFilesByPath.TryGetValue(secondaryFilePath, out var secondaryFile))
            {
                return true;
            }

            if (secondaryFile.IsCheckedOut)
            {
                if (throwException)
                {
                    throw new InvalidOperationException($"Вторичный файл '{secondaryFile}' взят на редактирование.");
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or empty code keeps the master's bare name, so "part" with "" stays "part", while
        /// "part" with "A1" becomes "part_A1".
        /// </summary>
        private static string GenerateOutputFileName(string fileName, string presentationCode)
        {
            if (string.IsNullOrEmpty(presentationCode))
            {
                return fileName;
            }

            return fileName + "_" + presentationCode;
        }

        private static string GenerateGroupName(FileObject fileObject)
        {
            return $"Генерация представлений для '{fileObject}'";
        }

        /// <summary>
        /// A new module reference is made on each call, but Generate calls this at most once.
        /// </summary>
        private static SelroLiaCadConversionModuleReferenceObject GetConversionModule(ServerConnection connection)
        {
            var fileConversionModuleReference = new FileConversionModuleReference(connection);

            return fileConversionModuleReference.GetDefaultSelroLiaCadConversionModule();
        }
    }
}
