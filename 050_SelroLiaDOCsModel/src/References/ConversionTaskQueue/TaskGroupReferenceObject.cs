using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.ConversionTaskQueue
{
    /// <summary>
    /// Объект справочника "Группы задач конвертации".
    /// </summary>
    public class TaskGroupReferenceObject : ConversionTaskQueueReferenceObject
    {
        internal TaskGroupReferenceObject(ConversionTaskQueueReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Папка, в которую следует сохранять файлы конвертации.
        /// </summary>
        /// <value>Объект папки, в которую следует сохранять файлы конвертации.</value>
        public FolderObject SaveFolder
        {
            get => (FolderObject)GetObject(RelationKeys.SaveFolder);
            set => SetLinkedObject(RelationKeys.SaveFolder, value);
        }

        /// <summary>
        /// Экземпляр приложения, осуществляющий конвертацию.
        /// </summary>
        public ReferenceObject InstanceConversionService
        {
            get => GetObject(RelationKeys.InstanceConversionService);
            set => SetLinkedObject(RelationKeys.InstanceConversionService, value);
        }

        /// <summary>
        /// Добавляет задачу конвертации исходного файла (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFile">Объект исходного файла.</param>
        /// <returns>Добавленная задача конвертации.</returns>
        public ConversionTaskReferenceObject AddConversionTask(FileConversionModule.FileConversionModuleReferenceObject conversationModule, FileObject sourceFile)
        {
            // All single-file overloads wrap the file in a one-element array and return the only
            // task, or null if none was created.
            return AddConversionTasks(conversationModule, new FileObject[] { sourceFile }, Guid.Empty, string.Empty, string.Empty).FirstOrDefault();
        }

        /// <summary>
        /// Добавляет задачу конвертации исходного файла (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFile">Объект исходного файла.</param>
        /// <param name="objectESP">ESP объекта, связанного с файлом.</param>
        /// <returns>Добавленная задача конвертации.</returns>
        public ConversionTaskReferenceObject AddConversionTask(FileConversionModule.FileConversionModuleReferenceObject conversationModule, FileObject sourceFile, Guid objectESP)
        {
            return AddConversionTasks(conversationModule, new FileObject[] { sourceFile }, objectESP, string.Empty, string.Empty).FirstOrDefault();
        }

        /// <summary>
        /// Добавляет задачу конвертации исходного файла (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFile">Объект исходного файла.</param>
        /// <param name="objectESP">ESP объекта, связанного с файлом.</param>
        /// <param name="conversionFormat">Формат конвертации.</param>
        /// <returns>Добавленная задача конвертации.</returns>
        public ConversionTaskReferenceObject AddConversionTask(FileConversionModule.FileConversionModuleReferenceObject conversationModule, FileObject sourceFile, Guid objectESP, string conversionFormat)
        {
            return AddConversionTasks(conversationModule, new FileObject[] { sourceFile }, objectESP, conversionFormat, string.Empty).FirstOrDefault();
        }

        /// <summary>
        /// Добавляет задачу конвертации исходного файла (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFile">Объект исходного файла.</param>
        /// <param name="objectESP">ESP объекта, связанного с файлом.</param>
        /// <param name="conversionFormat">Формат конвертации.</param>
        /// <param name="outputFileName">Имя выходного файла.</param>
        /// <returns>Добавленная задача конвертации.</returns>
        public ConversionTaskReferenceObject AddConversionTask(FileConversionModule.FileConversionModuleReferenceObject conversationModule, FileObject sourceFile, Guid objectESP, string conversionFormat, string outputFileName)
        {
            return AddConversionTasks(conversationModule, new FileObject[] { sourceFile }, objectESP, conversionFormat, outputFileName).FirstOrDefault();
        }

        /// <summary>
        /// Добавляет задачу конвертации исходного файла (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFile">Объект исходного файла.</param>
        /// <param name="objectESP">ESP объекта, связанного с файлом.</param>
        /// <param name="conversionFormat">Формат конвертации.</param>
        /// <param name="outputFileName">Имя выходного файла.</param>
        /// <param name="attachFilesToObject">Необходимо ли прикреплять к объекту конвертированные файлы.</param>
        /// <returns>Добавленная задача конвертации.</returns>
        public ConversionTaskReferenceObject AddConversionTask(FileConversionModule.FileConversionModuleReferenceObject conversationModule, FileObject sourceFile, Guid objectESP, string conversionFormat, string outputFileName, bool attachFilesToObject)
        {
            return AddConversionTasks(conversationModule, new FileObject[] { sourceFile }, objectESP, conversionFormat, outputFileName, attachFilesToObject).FirstOrDefault();
        }

        /// <summary>
        /// Добавляет задачу конвертации исходных файлов (по формату конвертации модуля конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<FileObject> sourceFiles)
        {
            return AddConversionTasks(conversationModule, sourceFiles, Guid.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Добавляет задачу конвертации исходных файлов (по формату конвертации модуля конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<FileObject> sourceFiles, Guid objectESP)
        {
            return AddConversionTasks(conversationModule, sourceFiles, objectESP, string.Empty, string.Empty);
        }

        /// <summary>
        /// Добавляет задачи конвертации исходных файлов (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <param name="conversionFormat">Формат конвертации.</param>
        /// <param name="outputFileName">Имя выходного файла (если исходных файлов несколько, то выходные файлы будут иметь порядковый номер).</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<FileObject> sourceFiles, Guid objectESP, string conversionFormat, string outputFileName)
        {
            // Passing null for the format object makes the core store the conversionFormat string
            // instead.
            return AddConversionTasksCore(conversationModule, CreateSourceFileCollection(sourceFiles, outputFileName), objectESP, conversionFormat, null, false, string.Empty, string.Empty);
        }

        /// <summary>
        /// Добавляет задачи конвертации исходных файлов (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <param name="conversionFormat">Формат конвертации.</param>
        /// <param name="outputFileName">Имя выходного файла (если исходных файлов несколько, то выходные файлы будут иметь порядковый номер).</param>
        /// <param name="attachFilesToObject">Необходимо ли прикреплять к объекту конвертированные файлы.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<FileObject> sourceFiles, Guid objectESP, string conversionFormat, string outputFileName, bool attachFilesToObject)
        {
            return AddConversionTasksCore(conversationModule, CreateSourceFileCollection(sourceFiles, outputFileName), objectESP, conversionFormat, null, attachFilesToObject, string.Empty, string.Empty);
        }

        /// <summary>
        /// Добавляет задачи конвертации исходных файлов (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <param name="conversionParameters">Параметры конвертации.</param>
        /// <param name="outputFileName">Имя выходного файла (если исходных файлов несколько, то выходные файлы будут иметь порядковый номер).</param>
        /// <param name="attachFilesToObject">Необходимо ли прикреплять к объекту конвертированные файлы.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<FileObject> sourceFiles, Guid objectESP, ReferenceObject conversionParameters, string outputFileName, bool attachFilesToObject)
        {
            // This cast throws InvalidCastException when conversionParameters is not a
            // ConversionFormatReferenceObject; a null value passes and falls back to the empty
            // format string.
            return AddConversionTasksCore(conversationModule, CreateSourceFileCollection(sourceFiles, outputFileName), objectESP, string.Empty, (ConversionFormat.ConversionFormatReferenceObject)conversionParameters, attachFilesToObject, string.Empty, string.Empty);
        }

        /// <summary>
        /// Добавляет задачи конвертации исходных файлов (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <param name="conversionFormatReferenceObject">Параметры конвертации.</param>
        /// <param name="outputFileName">Имя выходного файла (если исходных файлов несколько, то выходные файлы будут иметь порядковый номер).</param>
        /// <param name="attachFilesToObject">Необходимо ли прикреплять к объекту конвертированные файлы.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<FileObject> sourceFiles, Guid objectESP, ConversionFormat.ConversionFormatReferenceObject conversionFormatReferenceObject, string outputFileName, bool attachFilesToObject)
        {
            return AddConversionTasksCore(conversationModule, CreateSourceFileCollection(sourceFiles, outputFileName), objectESP, string.Empty, conversionFormatReferenceObject, attachFilesToObject, string.Empty, string.Empty);
        }

        /// <summary>
        /// Добавляет задачи конвертации исходных файлов (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <param name="conversionFormatReferenceObject">Параметры конвертации.</param>
        /// <param name="outputFileName">Имя выходного файла (если исходных файлов несколько, то выходные файлы будут иметь порядковый номер).</param>
        /// <param name="attachFilesToObject">Необходимо ли прикреплять к объекту конвертированные файлы.</param>
        /// <param name="prototypeFile">Путь к прототипу файла для передачи в сервис конвертации.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<FileObject> sourceFiles, Guid objectESP, ConversionFormat.ConversionFormatReferenceObject conversionFormatReferenceObject, string outputFileName, bool attachFilesToObject, string prototypeFile)
        {
            return AddConversionTasksCore(conversationModule, CreateSourceFileCollection(sourceFiles, outputFileName), objectESP, string.Empty, conversionFormatReferenceObject, attachFilesToObject, prototypeFile, string.Empty);
        }

        /// <summary>
        /// Добавляет задачи конвертации исходных файлов (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <param name="conversionFormatReferenceObject">Параметры конвертации.</param>
        /// <param name="outputFileName">Имя выходного файла (если исходных файлов несколько, то выходные файлы будут иметь порядковый номер).</param>
        /// <param name="attachFilesToObject">Необходимо ли прикреплять к объекту конвертированные файлы.</param>
        /// <param name="prototypeFile">Путь к прототипу файла для передачи в сервис конвертации.</param>
        /// <param name="conversionConfigurationSettings">Параметры конфигурации конвертации.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<FileObject> sourceFiles, Guid objectESP, ConversionFormat.ConversionFormatReferenceObject conversionFormatReferenceObject, string outputFileName, bool attachFilesToObject, string prototypeFile, string conversionConfigurationSettings)
        {
            return AddConversionTasksCore(conversationModule, CreateSourceFileCollection(sourceFiles, outputFileName), objectESP, string.Empty, conversionFormatReferenceObject, attachFilesToObject, prototypeFile, conversionConfigurationSettings);
        }

        /// <summary>
        /// Добавляет задачи конвертации исходных файлов (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов и имя выходного файла. Если выходное имя не указано, то оно вычисляется с указанным уровнем детализации.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <param name="conversionFormatReferenceObject">Параметры конвертации.</param>
        /// <param name="attachFilesToObject">Необходимо ли прикреплять к объекту конвертированные файлы.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<(FileObject, string)> sourceFiles, Guid objectESP, ConversionFormat.ConversionFormatReferenceObject conversionFormatReferenceObject, bool attachFilesToObject)
        {
            return AddConversionTasksCore(conversationModule, sourceFiles, objectESP, string.Empty, conversionFormatReferenceObject, attachFilesToObject, string.Empty, string.Empty);
        }

        /// <summary>
        /// Добавляет задачи конвертации исходных файлов (по указанному формату конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFiles">Объекты исходных файлов и имя выходного файла. Если выходное имя не указано, то оно вычисляется с указанным уровнем детализации.</param>
        /// <param name="objectESP">ESP объекта, которому принадлежат исходные файлы.</param>
        /// <param name="conversionFormatReferenceObject">Параметры конвертации.</param>
        /// <param name="attachFilesToObject">Необходимо ли прикреплять к объекту конвертированные файлы.</param>
        /// <param name="prototypeFile">Путь к прототипу файла для передачи в сервис конвертации.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<ConversionTaskReferenceObject> AddConversionTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<(FileObject, string)> sourceFiles, Guid objectESP, ConversionFormat.ConversionFormatReferenceObject conversionFormatReferenceObject, bool attachFilesToObject, string prototypeFile)
        {
            return AddConversionTasksCore(conversationModule, sourceFiles, objectESP, string.Empty, conversionFormatReferenceObject, attachFilesToObject, prototypeFile, string.Empty);
        }

        /// <summary>
        /// All AddConversionTasks overloads end here. Every task is created under this group and
        /// committed together by one EndChanges call.
        /// </summary>
        private List<ConversionTaskReferenceObject> AddConversionTasksCore(FileConversionModule.FileConversionModuleReferenceObject conversationModule, IReadOnlyCollection<(FileObject, string)> sourceFiles, Guid objectESP, string conversionFormat, ConversionFormat.ConversionFormatReferenceObject conversionFormatReferenceObject, bool attachFilesToObject, string prototypeFile, string conversionConfigurationSettings)
        {
            if (conversationModule == null)
            {
                throw new ArgumentNullException(nameof(conversationModule));
            }
            if (sourceFiles == null)
            {
                throw new ArgumentNullException(nameof(sourceFiles));
            }
            // Callers pass string.Empty when there are no settings, so null is treated as a caller
            // error rather than a default.
            if (conversionConfigurationSettings == null)
            {
                throw new ArgumentNullException(nameof(conversionConfigurationSettings));
            }

            List<ConversionTaskReferenceObject> result = new List<ConversionTaskReferenceObject>();
            // An empty input returns an empty list and commits nothing, before the class lookup
            // can fail.
            if (sourceFiles.Count <= 0)
            {
                return result;
            }

            if (Reference.Classes == null)
            {
                throw new InvalidOperationException(nameof(Reference.Classes) + " is null");
            }

            ConversionTaskQueueType conversionTask = (ConversionTaskQueueType)Reference.Classes.Find(ConversionTaskQueueTypes.Keys.ConversionTask);

            foreach ((FileObject sourceFile, string sourceFileOutputName) in sourceFiles)
            {
                ConversionTaskReferenceObject conversionTaskObject = (ConversionTaskReferenceObject)Reference.CreateReferenceObject(this, conversionTask);
                // The task name is the source file name without its extension, whatever output
                // name was chosen.
                conversionTaskObject.Name.Value = System.IO.Path.GetFileNameWithoutExtension(sourceFile.LocalPath);
                conversionTaskObject.ConversionModule = conversationModule;
                conversionTaskObject.SourceFile = sourceFile;
                conversionTaskObject.ObjectESP.Value = objectESP;
                conversionTaskObject.OutputFileName.Value = sourceFileOutputName;
                conversionTaskObject.AttachFilesToObject.Value = attachFilesToObject;
                // A null prototype path is stored as an empty string.
                conversionTaskObject.PathPrototypeFile.Value = prototypeFile ?? string.Empty;
                conversionTaskObject.ConversionConfigurationSettings.Value = conversionConfigurationSettings;
                // Only one of the two format sources is written: the format object when given,
                // otherwise the format string.
                if (conversionFormatReferenceObject != null)
                {
                    conversionTaskObject.ConversionFormatObject = conversionFormatReferenceObject;
                }
                else
                {
                    conversionTaskObject.ConversionFormat.Value = conversionFormat;
                }

                result.Add(conversionTaskObject);
            }

            // Nothing is committed until every task has been filled in; a failure partway through
            // the loop leaves none of them saved.
            SelroLia.DOCs.Model.References.Reference.EndChanges(result);
            return result;
        }

        /// <summary>
        /// Добавляет задачи конвертации дополнительных представлений (по указанным форматам конвертации).
        /// </summary>
        /// <param name="conversationModule">Модуль конвертации для конкретного исходного файла (поднимается по иерархии от задачи конвертации к группе задач конвертации).</param>
        /// <param name="sourceFile">Объекты исходных файлов.</param>       
        /// <param name="secondaryRepresentationParamsList">Параметры конвертации и имя выходного файла (а так же ссылка на текст шаблона) для каждого дополнительного представления.</param>
        /// <param name="attachSecondaryFilesToMasterFile">Необходимо ли прикреплять к главному конвертированному файлу дополнительные представления.</param>
        /// <returns>Добавленные задачи конвертации.</returns>
        public ICollection<SecondaryRepresentationTaskReferenceObject> AddSecondaryRepresentationTasks(FileConversionModule.FileConversionModuleReferenceObject conversationModule, FileObject sourceFile, IReadOnlyCollection<(ConversionFormat.ConversionFormatReferenceObject, string, Guid)> secondaryRepresentationParamsList, bool attachSecondaryFilesToMasterFile = true)
        {
            if (conversationModule == null)
            {
                throw new ArgumentNullException(nameof(conversationModule));
            }
            if (sourceFile == null)
            {
                throw new ArgumentNullException(nameof(sourceFile));
            }

            // No empty-list shortcut exists here, so an empty parameter list still checks Classes
            // and commits an empty batch.
            var created = new List<SecondaryRepresentationTaskReferenceObject>();
            if (Reference.Classes == null)
            {
                throw new InvalidOperationException(nameof(Reference.Classes) + " is null");
            }

            ConversionTaskQueueType conversionTaskType = (ConversionTaskQueueType)Reference.Classes.Find(ConversionTaskQueueTypes.Keys.SecondaryRepresentationTask);

            foreach ((ConversionFormat.ConversionFormatReferenceObject conversionFormat, string outputName, Guid secondaryRepresentationTemplate) in secondaryRepresentationParamsList)
            {
                SecondaryRepresentationTaskReferenceObject conversionTaskObject = (SecondaryRepresentationTaskReferenceObject)Reference.CreateReferenceObject(this, conversionTaskType);
                // For secondary representations the output name also serves as the task name.
                conversionTaskObject.Name.Value = outputName;
                conversionTaskObject.ConversionModule = conversationModule;
                conversionTaskObject.SourceFile = sourceFile;
                conversionTaskObject.OutputFileName.Value = outputName;
                conversionTaskObject.ConversionFormatObject = conversionFormat;
                // Here the attach flag stands for attaching to the main converted file, per the
                // parameter description.
                conversionTaskObject.AttachFilesToObject.Value = attachSecondaryFilesToMasterFile;
                conversionTaskObject.SecondaryRepresentationTemplate.Value = secondaryRepresentationTemplate;
                created.Add(conversionTaskObject);
            }

            SelroLia.DOCs.Model.References.Reference.EndChanges(created);
            return created;
        }

        // Создать входную коллекцию для файлов и имён выходных файлов.
        private static List<(FileObject, string)> CreateSourceFileCollection(IReadOnlyCollection<FileObject> files, string outputFileName)
        {
            List<(FileObject, string)> result = new List<(FileObject, string)>();
            int count = 1;
            foreach (var file in files)
            {
                if (count == 1 || string.IsNullOrEmpty(outputFileName))
                {
                    result.Add((file, outputFileName));
                }
                else
                {
                    result.Add((file, $"{outputFileName}({count})"));
                }

                count++;
            }

            return result;
        }

        /// <summary>
        /// <para>Получает задачи конвертации в порядке очереди.</para>
        /// <para>В порядке очереди значит: сначала приоритетные задачи, потом обычные. Если для какой-либо задачи выставлена отправка на согласования,
        /// но она ещё не завершена, то её на поставят на конвертацию (она пропустит выполнение до этого момента).</para>
        /// </summary>
        /// <remarks>В результат входит только объект с заполненными параметрами в соответствии с порядком конвертации.</remarks>
        /// <returns>Очередь задач.</returns>
        public Queue<ConversionTaskReferenceObject> GetConversionTaskQueue()
        {
            return Reference.GetConversionTaskQueue(this);
        }

        /// <summary>
        /// <para>Получает задачу конвертации в порядке очереди.</para>
        /// <para>В порядке очереди значит: сначала приоритетные задачи, потом обычные. Если для какой-либо задачи выставлена отправка на согласования,
        /// но она ещё не завершена, то её на поставят на конвертацию (она пропустит выполнение до этого момента).</para>
        /// </summary>
        /// <remarks>В результат входит только объект с заполненными параметрами в соответствии с порядком конвертации.</remarks>
        /// <param name="maxCount">Максимальное количество записей которое нужно вернуть.</param>
        /// <returns>Очередь задач.</returns>
        public Queue<ConversionTaskReferenceObject> GetConversionTaskQueue(int maxCount)
        {
            return Reference.GetConversionTaskQueue(this, maxCount);
        }

        /// <summary>
        /// Обновляет статус конвертации задачи на основе текущей очереди.
        /// </summary>
        public void UpdateTaskGroupStatus()
        {
            // A paused group keeps its status until it is changed explicitly.
            if (ConversionStatus == ConversionStatusType.Paused)
            {
                return;
            }

            ConversionStatusType status;
            // Pending tasks take precedence. Error is reported only when nothing is left to run,
            // and Completed only when there are no errors either.
            if (GetConversionTaskQueue().Count > 0)
            {
                status = ConversionStatusType.InQueue;
            }
            else if (Reference.GetConversionTaskQueue(this, ConversionStatusType.Error, -1).Count > 0)
            {
                status = ConversionStatusType.Error;
            }
            else
            {
                status = ConversionStatusType.Completed;
            }

            this.Modify(t =>
            {
                t.ConversionStatus = status;
            }, true);
        }
    }
}
