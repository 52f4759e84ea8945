using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ShellExtension;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	using System.Threading.Tasks;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Errors;
	using SelroLia.DOCs.Common.TextSerializers;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.DatabaseObjects.Cache.References;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.RPC;
	using SelroLia.DOCs.RPC.Server;
	using SelroLia.DOCs.Server.Common;
	using SelroLia.DOCs.ServerResources;
	using Strings = SelroLia.DOCs.ServerResources.Strings;
	

	#region ImportFileAction.cs

	class ImportFileAction : ImportObjectAction
	{
		/// <summary> Описание параметра справочника Файлы - "Полное имя файла" </summary>
		private readonly ParameterInfo _filePathParameter;
		/// <summary> Описание параметра справочника Файлы - "Расположение файла" </summary>
		private readonly ParameterInfo _fileStorageParameter;
		/// <summary> Описание параметра справочника Файлы - "Размер" </summary>
		private readonly ParameterInfo _fileSizeParameter;
		/// <summary> Описание параметра справочника Файлы - "Время файла" </summary>
		private readonly ParameterInfo _fileDateParameter;
		/// <summary> Список объектов-папок Файл </summary>
		private readonly List<int> _folders;
		/// <summary> Список классов объектов-файлов по их расширениям </summary>
		private readonly Dictionary<string, ClassObject> _extentions;
		/// <summary> Класс объектов Файл </summary>
		private readonly ClassObject _baseClass;
		/// <summary> Указывает, что производится обновление идентификаторов ссылок на объекты (внутренние и влияющие) и ссылок на файлы в этих объектах </summary>
		public override bool ContainsLinkedParameters => true;
		/// <summary> Список идентификаторов классов объектов - предков класса Файл </summary>
		private readonly List<int> _parentObjectClasses = new List<int>();
		/// <summary> Идентификатор класса справочника Файл </summary>
		private readonly Guid _baseClassGuid = new Guid("4731E1B6-B27E-4895-BE2F-B8140316BFC0");
		/// <summary> Соответствия файлов и хранилищ файлов </summary>
		private readonly Dictionary<int, int> _fileToFileStorages = new Dictionary<int, int>();
		/// <summary> По умолчанию используемое хранилище файлов </summary>
		private int _defaultStorageId = -1;

		/// <exception cref="ArgumentException">Не найден параметр справочника Файлы - "Полное имя файла"</exception>
		/// <exception cref="ArgumentException">Не найден параметр справочника Файлы - "Расположение файла"</exception>
		/// <exception cref="ArgumentException">Не найден параметр справочника Файлы - "Размер"</exception>
		/// <exception cref="ArgumentException">Не найден параметр справочника Файлы - "Время файла"</exception>
		public ImportFileAction(
			ImportContext context,
			ReferenceGateway referenceGateway,
			ImportGateway importGateway,
			ReferenceClassesInfo fileTypes)
			: base(context, referenceGateway, importGateway)
		{
			ParameterInfoCollection parameters = referenceGateway.Group.Parameters;
			_filePathParameter = parameters.Find(SystemFileReferenceFields.Path) ?? throw new ArgumentException(nameof(SystemFileReferenceFields.Path));
			_fileStorageParameter = parameters.Find(SystemFileReferenceFields.FileServerId) ?? throw new ArgumentException(nameof(SystemFileReferenceFields.FileServerId));
			_fileSizeParameter = parameters.Find(SystemFileReferenceFields.Size) ?? throw new ArgumentException(nameof(SystemFileReferenceFields.Size));
			_fileDateParameter = parameters.Find(SystemFileReferenceFields.LastChangeDate) ?? throw new ArgumentException(nameof(SystemFileReferenceFields.LastChangeDate));
			_folders = new List<int>(fileTypes.Classes.Count(c => c.ChildObjectClasses.Count > 0));
			_extentions = new Dictionary<string, ClassObject>(fileTypes.Classes.Count, StringComparer.OrdinalIgnoreCase);
			// Classes are sorted by depth before the loop because only the first non-abstract
			// class met for an extension is kept, so the sort order decides which class wins when
			// several share an extension.
			fileTypes.SortClassesByDepthLevel();
			foreach (ClassObject classObject in fileTypes.Classes)
			{
				// Any class with child classes counts as a folder; objects of these classes later
				// skip the size, date and copy steps.
				if (classObject.ChildObjectClasses.Count > 0)
					_folders.Add(classObject.Key.Id);
				// Classes that list the Файл class as a child are collected so that file types
				// created during import get the same parents.
				if (classObject.ChildObjectClasses.Contains(_baseClassGuid))
					_parentObjectClasses.Add(classObject.Key.Id);
				if (classObject.Key.Guid == _baseClassGuid)
					_baseClass = classObject;
				if (classObject.Abstract)
					continue;
				string extention = classObject.GetFileExtension();
				// A duplicate extension is ignored rather than overwriting the earlier entry.
				if (!_extentions.ContainsKey(extention))
					_extentions.Add(extention, classObject);
			}
		}

		/// <summary>Указывает, что класс справочника Файлы игнорируется при импорте ссылочных данных</summary>
		protected override bool IgnoreClass => true;

		/// <summary> Вызывается перед сохранением данных объекта в БД </summary>
		/// <param name="obj">Ссылочный объект</param>
		/// <param name="update">true, если объект обновляется, false, если добавляется</param>
		protected override void BeforeSaveObject(ReferenceDataObject obj, bool update)
		{
			base.BeforeSaveObject(obj, update);

			// Путь к файлу не может быть пустым
			string path = GetFilePath(obj);
			// The type is resolved before the folder check because a ClassId of 0 is replaced
			// here, and the folder check needs the final class.
			ValidateFileType(obj, path);
			// The storage is recorded before the folder check so folders also get an entry in
			// _fileToFileStorages, which lets their child files inherit the folder's storage in
			// ChangeFileStorage.
			CheckFileStorage(obj);

			// Директории не имеют свойств файлов
			if (_folders.Contains(Math.Abs(obj.ClassId)))
				return;

			// FindOldObject returns 0 when the Guid has no mapped source object; such a file
			// cannot be measured or copied, so the import stops with an exception.
			var file = new GuidKey(Context.FindOldObject(obj.Key.Guid, out int fileClassId), obj.Key.Guid);
			if (file.Id == 0)
				throw new InvalidOperationException("Missing object");

			// Установление параметров файла
			Context.TryGetFilePrameters(file, fileClassId, path, out long? fileSize, out DateTime? fileDate);

			if (fileSize != null)
			{
				// SingleOrDefault throws if the object carries the size parameter more than once,
				// so an existing value is overwritten and never duplicated.
				Parameter parameter = obj.Parameters.SingleOrDefault(p => p.ParameterId == _fileSizeParameter.Key.Id);
				if (parameter != null)
					parameter.Value = fileSize;
				else
					obj.Parameters.Add(ParametersFactory.Create(_fileSizeParameter.Key.Id, fileSize.Value, _fileSizeParameter.CertificateGuid));
			}

			if (fileDate != null)
			{
				Parameter parameter = obj.Parameters.SingleOrDefault(p => p.ParameterId == _fileDateParameter.Key.Id);
				if (parameter != null)
					parameter.Value = fileDate;
				else
					obj.Parameters.Add(ParametersFactory.Create(_fileDateParameter.Key.Id, fileDate.Value, _fileDateParameter.CertificateGuid));
			}
		}

		/// <summary>Получает свойство файла полное имя файла</summary>
		/// <param name="obj">Ссылочный объект</param>
		/// <exception cref="InvalidOperationException">Свойства не заданы</exception>
		protected string GetFilePath(ReferenceDataObject obj)
		{
			// Single throws if the path parameter is missing or repeated, so every file object
			// must carry exactly one path.
			return obj.Parameters.Single(p => p.ParameterId == _filePathParameter.Key.Id).Value.ToString();
		}

		/// <summary>Проверяет, что у файла имеется корректный класс объекта</summary>
		/// <param name="obj">Ссылочный объект</param>
		/// <param name="path">Полное имя файла</param>
		protected void ValidateFileType(ReferenceDataObject obj, string path)
		{
			// Only objects that arrive without a class get a type from the extension; an existing
			// ClassId is kept even if it does not match the extension.
			if (obj.ClassId == 0)
			{
				// The extension is taken without its leading dot, matching the keys built from
				// GetFileExtension in the constructor.
				string extention = Path.GetExtension(path).TrimStart('.');
				if (!_extentions.TryGetValue(extention, out ClassObject classObject))
				{
					// An unknown extension gets a new class derived from the base Файл class and
					// placed in its group.
					classObject = new ClassObject { GroupId = _baseClass.GroupId, BaseClassId = _baseClass.Key.Id };
					classObject.SetFileExtension(extention);
					classObject.Name = ShellFileExtension.GetFileTypeName(Path.GetFileName(path), true);

					// Не смог получить тип файла, создаем тип явно
					if (string.IsNullOrEmpty(classObject.Name))
						classObject.Name = "\"" + extention.ToUpper() + "\"";

					var changes = new ClassObjectChanges(classObject);
					if (_parentObjectClasses.Count > 0)
					{
						changes.AddedParentObjectClasses.AddRange(_parentObjectClasses);
					}
					// The class is saved at once so it has a key before the object refers to it,
					// and it is cached so later files with the same extension reuse it instead of
					// creating another.
					classObject.Key = ImportGateway.ClassesGateway.SaveClassObject(classObject, changes, Context, false);
					_extentions.Add(extention, classObject);
				}
				obj.ClassId = classObject.Key.Id;
			}
		}

		/// <summary> Вызывается после сохранения объекта в БД, когда отработали триггеры и имеется версия объекта </summary>
		/// <param name="obj">Ссылочный объект</param>
		/// <param name="update">true, если объект обновляется, false, если добавляется</param>
		protected override async ValueTask ObjectCompleteAsync(ReferenceDataObject obj, bool update)
		{
			await base.ObjectCompleteAsync(obj, update).ConfigureAwait(false);

			// Копирование файлов у объектов, которые не являются директориями
			if (_folders.Contains(Math.Abs(obj.ClassId)))
				return;

			// Folders are skipped because they have no file content to copy.
			await CopyFileAsync(obj).ConfigureAwait(false);
		}

		/// <summary>Проверяет соответствия файлового ресурса и хранилища на котором он физически лежит</summary>
		/// <param name="obj">Ссылочный объект</param>
		protected void CheckFileStorage(ReferenceDataObject obj)
		{
			int oldId = Context.FindOldObject(obj.Key.Guid);
			// A storage of 0 means the source file has no known storage, so one is chosen and
			// written into the object.
			int serverId = Context.FindFileServer(oldId);
			if (serverId == 0)
			{
				serverId = ChangeFileStorage(obj);
			}
			// The entry is keyed by the source id so child objects can find it through their
			// parent's source id.
			_fileToFileStorages[oldId] = serverId;
		}

		/// <summary>Устанавливает хранилище файла</summary>
		/// <param name="obj">Ссылочный объект</param>
		/// <returns>Идентификатор объекта хранилища</returns>
		private int ChangeFileStorage(ReferenceDataObject obj)
		{
			int serverId = 0;
			if (obj.ParentId > 0)
			{
				// The parent's storage is only found if the parent went through CheckFileStorage
				// earlier in this action; otherwise the default storage is used.
				var parentId = Context.FindOldObject(obj.ParentId, ReferenceGateway.Group.Key.Guid);
				if (parentId > 0 && _fileToFileStorages.TryGetValue(parentId, out int id))
				{
					serverId = id;
				}
			}
			if (serverId == 0)
			{
				// -1 marks the default storage as not yet read, so the database is queried once
				// per action and the result is reused.
				if (_defaultStorageId < 0)
				{
					FileServersGateway gateway = new FileServersGateway(ImportGateway.Database, null);
					_defaultStorageId = gateway.GetDefaultFileServer();
				}
				serverId = _defaultStorageId;
			}

			int fileStorageParameterId = _fileStorageParameter.Key.Id;
			// An existing storage parameter is updated rather than added, so the object keeps
			// exactly one, which CopyFileAsync later reads with Single.
			Parameter parameter = obj.Parameters.SingleOrDefault(p => p.ParameterId == fileStorageParameterId);
			if (parameter != null)
				parameter.Value = serverId;
			else
				obj.Parameters.Add(ParametersFactory.Create(fileStorageParameterId, serverId, _fileStorageParameter.CertificateGuid));
			return serverId;
		}

		/// <summary>Выполняет копирование введенных файлов</summary>
		/// <param name="obj">Ссылочный объект</param>
		protected virtual ValueTask CopyFileAsync(ReferenceDataObject obj)
		{
			var sourceKey = new GuidKey(Context.FindOldObject(obj.Key.Guid, out int sourceClassId), obj.Key.Guid);
			if (sourceKey.Id == 0)
				throw new InvalidOperationException("Missing object");

			// The direct cast requires the storage value to be a boxed int; ChangeFileStorage
			// always stores an int.
			var fileStorageId = (int)obj.Parameters.Single(p => p.ParameterId == _fileStorageParameter.Key.Id).Value;
			var path = obj.Parameters.Single(p => p.ParameterId == _filePathParameter.Key.Id).Value.ToString();

			// The object's Version is passed because this runs after saving, when the new version
			// exists.
			Context.CopyFile(sourceKey, sourceClassId, obj.Key, obj.Version, fileStorageId, path);
			return default;
		}

		/// <summary>Возвращает ключевой параметр объекта - полное имя файла</summary>
		public override ParameterInfo KeyParameterInfo => _filePathParameter;
		/// <summary>Возвращает параметр объекта, в котором хранится идентификатор хранилища файла</summary>
		public override ParameterInfo FileServerParameterInfo => _fileStorageParameter;

		/// <summary>Возвращает ключ объекта</summary>
		public override object GetObjectKey(ReferenceDataObject obj)
		{
			// The key is read through the source server's parameter id, since incoming objects
			// still carry parameter ids from the source.
			int oldFilePathParameterId = GetFilePathParameterId();
			return GetFilePathValue(obj, oldFilePathParameterId);
		}

		/// <summary>Создает условие, по которому проверяется наличие объекта в БД</summary>
		protected override void AddCheckExistTerm(SelectQueryBuilder query, IReadOnlyList<ReferenceDataObject> objects)
		{
			int oldFilePathParameterId = GetFilePathParameterId();
			IEnumerable<string> filePaths = objects.Select(obj => GetFilePathValue(obj, oldFilePathParameterId));

			query.Where.AddOneOfStrings(_filePathParameter, filePaths);
		}

		/// <summary>Получает идентификатор параметра справочника, в котрого хранится полное имя файла</summary>
		/// <exception cref="InvalidCastException">Свойства не заданы</exception>
		private int GetFilePathParameterId()
		{
			int oldFilePathParameterId = Context.FindOldObject(_filePathParameter.Key.Guid);
			// Without a mapping for the path parameter no file key can be built, so the whole
			// action fails rather than matching on nothing.
			if (oldFilePathParameterId == 0)
				throw new InvalidCastException(Strings.Texts.FilePathParameterNotFound);

			return oldFilePathParameterId;
		}

		/// <summary>Ключ объекта Файл - полное имя файла в нижнем регистре</summary>
		/// <param name="obj">Ссылочный объект</param>
		/// <param name="oldFilePathParameterId">Идентификатор на сервере параметра Путь к файлу</param>
		/// <exception cref="InvalidOperationException">Свойства не заданы</exception>
		private static string GetFilePathValue(ReferenceDataObject obj, int oldFilePathParameterId)
		{
			// The path is lower-cased so objects whose paths differ only in case map to the same
			// key. For example "C:\Docs\A.TXT" and "c:\docs\a.txt" both give "c:\docs\a.txt".
			string value = obj.Parameters.Find(p => p.ParameterId == oldFilePathParameterId)?.Value?.ToString().ToLower();
			// A missing or empty path throws, naming the object's Guid.
			if (string.IsNullOrEmpty(value))
				throw new InvalidOperationException(string.Format(Strings.Texts.FilePathParameterIsEmptyFormat, obj.Key.Guid));

			return value;
		}

		/// <summary>Импортирует объекты, назначая новые идентификаторы (Guid) тем объектам, чьи идентификаторы уже заняты в БД другими объектами</summary>
		internal override async ValueTask ImportObjectsAsync(
			List<TempImportObject> tempObjects,
			bool skipUpdateExistingObjects,
			Dictionary<object, ReferenceDataObjectDbInfo> existingDbObjects,
			Dictionary<object, FailedObjectDescription> failedObjects,
			ReferenceDataCache dataCache)
		{
			// In convert mode Guids are kept as they are; otherwise colliding Guids are replaced
			// before the base import runs.
			if (!Context.IsConvertMode)
			{
				// Only objects not already matched to a database row are checked for a Guid
				// already taken in the database.
				List<GuidKey> existingKeys = ReferenceGateway.GetGuidKeys(tempObjects
					.Where(x => x.ExistingDatabaseId == 0)
					.Select(x => x.DataObject.Key.Guid)
					.ToList());

				foreach (TempImportObject tempObject in tempObjects)
				{
					int oldId = Context.FindOldObject(tempObject.DataObject.Key.Guid);
					// A new Guid is given when the Guid maps to a different source object or is
					// already used in the database, so the incoming file never overwrites an
					// unrelated one.
					if (oldId != 0 && oldId != tempObject.DataObject.Key.Id
						|| existingKeys.Any(x => x.Guid == tempObject.DataObject.Key.Guid))
					{
						tempObject.DataObject.Key.Guid = Guid.NewGuid();
					}
				}
			}

			await base.ImportObjectsAsync(tempObjects, skipUpdateExistingObjects, existingDbObjects, failedObjects, dataCache);
		}
	}

	#endregion ImportFileAction.cs

	#region ImportFromClientGateway.cs

	/// <summary>Шлюз для синхронизации данных из другого сервера</summary>
	public sealed partial class ImportFromClientGateway : XmlImportGateway, IDisposable
	{
		/// <summary>Потоковый получатель информации для передачи объекта</summary>
		private readonly RequestReader<ImportMessage> _request;
		/// <summary>Потоковый приемник результирующей информации</summary>
		private readonly ResponseWriter<ImportPartMessage> _response;
		/// <summary>Информация, откуда получать импортируемые данные</summary>
		private readonly DataImportMessage _inputMessage;
		/// <summary>Текущее смещение от начала данных</summary>
		private long _counter;

		/// <summary>Список файлов к загрузке</summary>
		private List<ReferenceDataObject> _files;
		/// <summary>Соответствия для идентификаторов объектов в приемнике и источнике</summary>
		private Dictionary<int, int> _filesCompliances;
		/// <summary>Обертка для входного потока импортируемых данных</summary>
		private ImportStream _input;
		/// <summary>Текущий этап импорта</summary>
		private ImportStage _stage;

		/// <summary>Конструирует экзмепляр объекта веб-шлюза, предназначенного для синхронизации данных с другим сервером DOCs</summary>
		public ImportFromClientGateway(
			DatabaseGateway database,
			ClientSessionData session,
			DataImportMessage message,
			RequestReader<ImportMessage> request,
			ResponseWriter<ImportPartMessage> response)
			: base(database, session)
		{
			_inputMessage = message;
			_request = request;
			_response = response;

			IncludeStructure = message.ImportStructure;
			IncludeObjects = message.ImportObjects;
			IncludeViews = message.ImportViews;
			IncludeDialogs = message.ImportDialogs;
			IncludeAccesses = message.ImportAccesses;
			IncludeApplications = message.ImportApplications;
			SendImportedObjects = message.SendImportedObjects;
			IncludeSigningParameters = message.ImportSigningParameters;

			// Only sync messages carry master server settings; for a plain import these properties
			// keep their defaults.
			if (message is SyncDataImportMessage syncDataMessage)
			{
				IsSyncData = true;
				if (syncDataMessage.MasterDataServer != Guid.Empty)
					MasterServer = new GuidKey(syncDataMessage.MasterDataServer);
				MasterServerDescription = syncDataMessage.MasterServerDescription;
				UseMasterServerWhiteList = syncDataMessage.UseMasterServerWhiteList;
				MasterServerReferences = syncDataMessage.MasterServerReferences;
				AutoCheckIn = syncDataMessage.AutoCheckIn;
				CheckInComment = syncDataMessage.CheckInComment;
				SendVersionAndDates = syncDataMessage.SendVersionAndDates;
				// Stages are always sent during sync, whatever the message says.
				SendStages = true;
				AutoUnlock = syncDataMessage.AutoUnlock;
			}
		}

		/// <summary>Освобождает входной поток</summary>
		public void Dispose()
		{
			_input?.Dispose();
		}

		/// <summary>Выполняет действия выделенного ресурса</summary>
		/// <exception cref="FaultException{CustomErrorData}">Неподдерживаемый формат входных данных</exception>
		public async Task Import()
		{
			try
			{
				// Упаковка входного потока в объект, выполняющий чтение данных
				_input = new ImportStream(_request);

				var context = new ImportContext(Database, _inputMessage.Mode, _inputMessage.ReferenceSettings, _inputMessage.DdxFileName, false)
				{
					OverrideUserDefinedAccesses = true,
					SendVersionAndDates = SendVersionAndDates,
					SendStages = SendStages,
				};

				// The reader is disposed before the final flush; files still queued below a full
				// batch are sent by the next call.
				using (TextDataReader reader = TextDataManager.CreateReader(_input, _inputMessage.DataFormat))
					await ImportAsync(reader, context).ConfigureAwait(false);

				// This sends the last, partial batch of files, because batches are only flushed
				// when full or when a new reference starts.
				await ImportFilesAsync().ConfigureAwait(false);

				await OnProcess(null, null, null, ImportPartObjectNames.Undefined, null).ConfigureAwait(false);
			}
			catch (UnsupportedFileFormatException e)
			{
				var faultDetail = new ImportFaultDetail
				{
					FileFormatProductVersion = e.ProductVersion?.ToString()
				};
				throw Fault.Build(FaultType.UnsupportedImportFileFormatError, CustomErrorData.Create(faultDetail));
			}
			finally
			{
				// The input stream is released on every exit, including faults; Dispose may
				// release it again later.
				_input?.Dispose();
			}
		}

		/// <summary>Обрабатывает файлы у сообщения</summary>
		/// <param name="file">Файл</param>
		/// <param name="context">Контекст импорта</param>
		public async ValueTask ImportFileAsync(ReferenceDataObject file, ImportContext context)
		{
			// The lists are created on first use, so ImportFilesAsync must tolerate them being
			// null.
			if (_files == null)
				_files = new List<ReferenceDataObject>(20);
			if (_filesCompliances == null)
				_filesCompliances = new Dictionary<int, int>(20);
			file.ConvertSerializableParametersToParameters();
			_files.Add(file);
			if (context != null)
			{
				var fileId = context.FindOldObject(file.Key.Guid);
				// Only files with a known source object get a mapping; others are sent with no
				// mapping entry.
				if (fileId > 0)
				{
					_filesCompliances[file.Key.Id] = fileId;
				}
			}
			// The batch is flushed when exactly ImportStepSize files are queued, which keeps each
			// message to at most that many files.
			if (_files.Count == ImportStepSize)
			{
				await ImportFilesAsync().ConfigureAwait(false);
			}
		}

		/// <summary>Возвращает действие для импорта ссылочных данных</summary>
		/// <param name="referenceGateway">Описание справочника</param>
		/// <param name="context">Контекст импорта данных</param>
		/// <param name="classes">Основанные на справочнике классы</param>
		protected override async Task<ImportObjectAction> CreateObjectAction(ReferenceGateway referenceGateway, ImportContext context, ReferenceClassesInfo classes)
		{
			// Queued files are flushed before moving to another reference, so a batch never mixes
			// files gathered under different references.
			await ImportFilesAsync().ConfigureAwait(false);

			// The Files reference gets its own action; all others use the base behaviour.
			if (referenceGateway.Group.Key.Guid == SystemParameterGroups.Files)
				return new ImportClientFileAction(context, referenceGateway, this, classes);

			return await base.CreateObjectAction(referenceGateway, context, classes).ConfigureAwait(false);
		}

		/// <summary>Передает накопленные файлы в выходной поток</summary>
		/// <exception cref="FaultException">Не удалось записать сообщение в выходной поток</exception>
		private async Task ImportFilesAsync()
		{
			// Covers both no files queued yet, when the lists are still null, and an empty batch.
			if (_files.IsNullOrEmpty())
				return;

			try
			{
				var message = new ImportPartMessage
				{
					ObjectHandle = _inputMessage.ObjectHandle,
					Counter = _input.Position,
					TotalCount = _inputMessage.StreamLength,
					State = default(ImportPartState),
					Objects = _files,
					IdCompliances = _filesCompliances,
				};

				// The offset sent is the current input stream position, so progress reflects how
				// much of the input has been read.
				_counter = message.Counter;
				// A false result from WriteAsync is turned into a stream fault.
				if (!await _response.WriteAsync(message).ConfigureAwait(false))
					throw Fault.Build(FaultType.ImportCanceled);
			}
			finally
			{
				// The lists are cleared even when the write fails, so a failed batch is not sent
				// again. The message holds these same list instances, so they are emptied once the
				// write returns.
				_files.Clear();
				_filesCompliances.Clear();
			}
		}
	}

	#endregion ImportFromClientGateway.cs
}
