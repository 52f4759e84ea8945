using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common.Helpers
{
	using System.Security.Cryptography;

	using Configuration;

	/// <summary>
	/// Реализует механизмы управления временными файлами
	/// </summary>
	public static class FilesManager
	{
		#region Поля

		/// <summary>
		/// Tasks started through ExecuteAsync are kept here so Close can wait for them.
		/// </summary>
		private static readonly List<Task> _tasks = new List<Task>();
		/// <summary>
		/// Milliseconds: Close waits at most 60 seconds for running tasks.
		/// </summary>
		private const int _tasksCloseTimeout = 60000;

		private static readonly CancellationTokenSource _commonTokenSource = new CancellationTokenSource();
		private static readonly CancellationToken _commonToken = _commonTokenSource.Token;

		#region Коллекция открытых временных файлов
		
		/// <summary>
		/// Возвращает все временные файлы, созданные в ходе текущей сессии работы с SelroLiaDocsModel.
		/// </summary>
		private static readonly ConcurrentDictionary<Guid, TemporaryFile> _files = new ConcurrentDictionary<Guid, TemporaryFile>();

		#endregion

		#region Вспомогательные поля для работы с файловой системой
		
		/// <summary>
		/// Путь временного каталога ответственности текущей сессии SelroLiaDocsModel.
		/// </summary>
		public static readonly string SessionTempDirectory;

		/// <summary>
		/// Корневой каталог файлового менеджера.
		/// </summary>
		private static readonly string _managerDirectoryPath;

		// Название корневодо каталога временных файлов SDK.
		private const string _managerDirectoryName = "SelroLiaFileManager";

		/// <summary>
		/// Путь блокирущего сессию файла.
		/// </summary>
		private const string _lockingFileInitialName = "FileManagerLockingFile";

		/// <summary>
		/// Уникальное (на основе id текущего процесса) название текущего блокирующего сессию файла.
		/// </summary>
		private static readonly string _lockingFileName;

		/// <summary>
		/// Поток для блокировки сессии временных файлов от удаления сессией менеджера старых сессий.
		/// </summary>
		private static readonly FileStream _lockingFileStream;

		#endregion

		/// <summary>
		/// Указывает, была ли закрыта работа менеджера с временными файлами данной сессии.
		/// </summary>
		private static bool _closed;

		#endregion

		#region Конструкторы
		
		/// <summary>
		/// Статический конструктор файлового менеджера.
		/// </summary>
		static FilesManager()
		{
			// Эта ошибка никогда не возникнет, т.к. на данный момент СДК целевые библиотеки СДК не будут компилироваться для других платформ.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT && Environment.OSVersion.Platform != PlatformID.Unix)
			{
				// An exception from a static constructor makes every later use of this class throw
				// TypeInitializationException.
				throw new NotSupportedException();
			}

			// The configured folder is used only if it is a valid path and can be created.
			// Otherwise the fallback is <system temp>/SelroLiaFileManager.
			var configuration = new ConfigurationManagerHelper(null);
			_managerDirectoryPath = configuration.GetStringSetting("FilesManagerDefaultFolder");

			try
			{
				if (PathHelper.IsValidPath(_managerDirectoryPath))
				{
					Directory.CreateDirectory(_managerDirectoryPath);
				}
				else
				{
					_managerDirectoryPath = null;
				}
			}
			catch
			{
				_managerDirectoryPath = null;
			}

			if (_managerDirectoryPath == null)
			{
				_managerDirectoryPath = PathHelper.GetPlatformDependentPath(Path.Combine(Path.GetTempPath(), _managerDirectoryName));
			}

			// The session folder is named after the local time in milliseconds, since one tick is
			// 100 ns. For example, 637000000000000000 ticks give "63700000000000".
			var uniqueSessionName = (DateTime.Now.Ticks / 10000).ToString();
			SessionTempDirectory = PathHelper.GetPlatformDependentPath(Path.Combine(_managerDirectoryPath, uniqueSessionName));

			Directory.CreateDirectory(SessionTempDirectory);

			// Every session uses the same lock file name, so cleanup can look for it in other
			// session folders. On Unix the leading dot hides it; on Windows the Hidden attribute
			// does.
			_lockingFileName = Environment.OSVersion.Platform == PlatformID.Win32NT ? _lockingFileInitialName : String.Concat(".", _lockingFileInitialName);
			var lockingFilePath = Path.Combine(SessionTempDirectory, _lockingFileName);

			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				// The file is created and hidden before the exclusive open. Open is used rather
				// than Create because re-creating a hidden file fails on Windows.
				File.WriteAllText(lockingFilePath, string.Empty);
				File.SetAttributes(lockingFilePath, File.GetAttributes(lockingFilePath) | FileAttributes.Hidden);
				// The stream stays open with FileShare.None for the whole session. Cleanup running
				// in another process detects this session as alive because it cannot open the
				// file.
				_lockingFileStream = File.Open(lockingFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
			}
			else
			{
				_lockingFileStream = File.Open(lockingFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
			}


			// Not awaited: the constructor returns at once, and exceptions from the scan are not
			// observed here.
			Task.Run(CleanupOldSessionFilesAsync);
		} 

		#endregion

		#region Методы
		
		#region Создание временных файлов

		/// <summary>
		/// Создает временный файл с указанным расширением, возвращает указатель на него.
		/// Необходимо учитывать, что выделяемый файл не будет сразу в распоряжении пользователя SDK, т.к. он все равно будет единолично заблокирован классом SelroLiaDocsModel в ходе текущей сессии работы с ним.
		/// Файл будет создан тогда же когда и будет вызван метод.
		/// </summary>
		/// <param name="extension">Расширение запрашиваемого временного файла.</param>
		/// <param name="tempFileDirectory">Каталог, относительно которого требуется создать временный файл. В случае null - создание в корневой папке.</param>
		/// <exception cref="InvalidOperationException">В результате невозможности создать файл.</exception>
		/// <exception cref="ArgumentNullException">Когда один из аргументов null.</exception>
		/// <returns>Ссылку на создающийся временный файл.</returns>
		public static TemporaryFile CreateTemporaryFileWithSpecificExtension(string extension, string tempFileDirectory = null)
		{
			if (String.IsNullOrEmpty(extension))
			{
				throw new ArgumentNullException(nameof(extension));
			}

			// The generated name is half a GUID string, and the given extension follows the dot.
			return CreateTemporaryFile(GenerateTemporaryName() + "." + extension, tempFileDirectory);
		}

		#endregion

		#region Проверка кэширования файлов

		/// <summary>
		/// Пытается получить из кэша временный файл с указанных названием.
		/// </summary>
		/// <param name="fileName">Название файла с расширением.</param>
		/// <param name="tempFileDirectory">Оригинальный путь каталога с временным файлом.</param>
		/// <param name="tempFile">Выходной параметр - закэшированный файл.</param>
		public static bool TryGetTemporaryFile(string fileName, out TemporaryFile tempFile, string tempFileDirectory = null)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException(nameof(fileName));
			}

			// The key is a hash of the relative folder plus the name, so the same name in
			// different subfolders gives separate entries.
			return _files.TryGetValue(CalculateFileGuid(fileName, tempFileDirectory), out tempFile);
		}

		/// <summary>
		/// Возвращает данные о ранее созданном временном файле, иначе создает новый файл с запрашиваемым названием.
		/// </summary>
		/// <param name="fileName">Название запрашиваемого временного файла с расширением.</param>
		/// <param name="tempFileDirectory">Оригинальный путь каталога с временным файлом.</param>
		/// <returns>Экземпляр класса TemporaryFile, представляющий временный файл.</returns>
		public static TemporaryFile GetOrCreateTemporaryFile(string fileName, string tempFileDirectory = null)
		{
			TemporaryFile tempFile;

			return TryGetTemporaryFile(fileName, out tempFile, tempFileDirectory)
				? tempFile
				: CreateTemporaryFile(fileName, tempFileDirectory);
		}

		/// <summary>
		/// Проверяет, создан ли уже файл с запрошенным именем.
		/// </summary>
		/// <param name="fileName">Имя проверяемого временного файла с расширением.</param>
		/// <param name="tempFileDirectory">Оригинальный путь каталога с временным файлом.</param>
		/// <exception cref="ArgumentNullException">Когда название файла равно null.</exception>
		/// <returns>Признак существования файла.</returns>
		public static bool Exists(string fileName, string tempFileDirectory = null)
		{
			if (String.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException(nameof(fileName));
			}

			var platformTempFileDirectory = String.IsNullOrEmpty(tempFileDirectory)
				? String.Empty
				: PathHelper.GetPlatformDependentPath(tempFileDirectory);

			var temporaryFileFullFilePath = Path.Combine
			(
				String.IsNullOrEmpty(platformTempFileDirectory)
					? SessionTempDirectory
					: Path.Combine(SessionTempDirectory, platformTempFileDirectory),
				fileName
			);

			// True if the file is tracked, or if a file with that path already exists on disk in
			// the session folder, even one this class did not create.
			return _files.ContainsKey(CalculateFileGuid(fileName, tempFileDirectory)) || File.Exists(temporaryFileFullFilePath);
		}

		#endregion

		#region Очистка менеджера

		/// <summary>
		/// Удаляет каталог и все его файлы во временном каталоге текущей сессии менеджера.
		/// </summary>
		/// <param name="directoryPath">Подкаталог сессии для удаления.</param>
		/// <exception cref="ArgumentNullException">Когда путь к удаляемому временному каталогу равен null.</exception>
		public static void ClearTempDirectory(string directoryPath)
		{
			if (String.IsNullOrEmpty(directoryPath))
			{
				throw new ArgumentNullException(nameof(directoryPath));
			}

			var platformDependentDirectoryPath = Path.Combine(SessionTempDirectory, directoryPath);

			// A missing folder is not an error, and tracked files under it are left as they are.
			if (!Directory.Exists(platformDependentDirectoryPath))

			{
				return;
			}

			// Удаляем все временные файлы, находящиеся в данном каталоге, из стартового списка менеджера.
			foreach (var tempFile in _files.Values.Where(x => x.Directory.StartsWith(Path.Combine(SessionTempDirectory, PathHelper.GetPlatformDependentPath(directoryPath)))))

			{
				tempFile.Dispose();
			}

			// Files are disposed before the folder is deleted, so their handles do not block the
			// deletion.
			Directory.Delete(platformDependentDirectoryPath, true);
		}

		/// <summary>
		/// Удаляет указанный временный файл. Если файл НЕ временный - оно не сработает.
		/// </summary>
		/// <param name="fileName">Имя файла для удаления.</param>
		/// <param name="tempFileDirectory">Оригинальный путь каталога с временным файлом.</param>
		public static void CloseTempFile(string fileName, string tempFileDirectory = null)
		{
			if (!TryGetTemporaryFile(fileName, out var tempFile, tempFileDirectory))
			{
				return;
			}

			tempFile.Dispose();
		}

		/// <summary>
		/// Асинхронно удаляет указанный временный файл. Если файл НЕ временный - оно не сработает.
		/// </summary>
		/// <param name="fileName">Имя файла для удаления.</param>
		/// <param name="tempFileDirectory">Оригинальный путь каталога с временным файлом.</param>
		public static async void CloseTempFileAsync(string fileName, string tempFileDirectory = null)
		{
			if (!TryGetTemporaryFile(fileName, out var tempFile, tempFileDirectory))
			{
				return;
			}

			// ReSharper disable once MethodSupportsCancellation
			await tempFile.DisposeAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Закрывает FilesManager для текущей сессии SDK.
		/// </summary>
		public static void Close()
		{
			// Repeated calls do nothing. _closed is set only at the end, so a call that throws
			// earlier leaves the manager open.
			if (_closed)
			{
				return;
			}

			try
			{
				// Cancelling first makes ExecuteAsync skip further deletions. WaitAll throws if a
				// task was cancelled or failed; in that case the list is cleared.
				_commonTokenSource.Cancel();
				Task.WaitAll(_tasks.ToArray(), _tasksCloseTimeout);
			}
			catch
			{
				_tasks.Clear();
			}

			_commonTokenSource.Dispose();

			if (Directory.Exists(SessionTempDirectory))
			{
				// The lock stream must be closed first, because the locked file lies inside the
				// folder being deleted.
				_lockingFileStream.Close();

				try
				{
					// A failed delete is ignored. The folder is left without an open lock, so a
					// later session's cleanup can remove it.
					Directory.Delete(SessionTempDirectory, true);
				}
				catch
				{

				}
			}

			_closed = true;
		}

		/// <summary>
		/// Закрывает FilesManager для текущей сессии SDK. Асинхронная версия.
		/// </summary>
		public static async Task CloseAsync()
		{
			await Task.Run(Close).ConfigureAwait(false);
		}
		
		#endregion

		#region Приватные методы

		
		// Получает сгенерированное уникальное имя для временного файла.
		private static string GenerateTemporaryName()
		{
			var generatedFileName = Guid.NewGuid().ToString();

			// A GUID string has 36 characters, so the name is its first 18, for example
			// "3f2504e0-4f89-11d3".
			return generatedFileName.Substring(0, generatedFileName.Length / 2);
		}

		/// <summary>
		/// Создает пустой временный файл в зависимости от переданного значения.
		/// </summary>
		/// <param name="fileName">Имя временного файла. Если имя не было передано - создает имя самостоятельно.</param>
		/// <param name="tempFileDirectory">Папка временного файла от корневой временной директории. Если имя не было передано - создает в корневой папке.</param>
		/// <returns>Ссылка на созданный временный файл.</returns>
		private static TemporaryFile CreateTemporaryFile(string fileName = null, string tempFileDirectory = null)
		{
			TemporaryFile result;

			//Если имя файла было передано, то происходит проверка на наличие ранее созданного файла с данным именем. Если да, то возвращается существующий файл.
			if (!fileName.IsNullOrEmpty() && _files.TryGetValue(CalculateFileGuid(fileName, tempFileDirectory), out result))
			{
				return result;
			}

			//Если имя файла не было передано, то оно генерируется.
			if (fileName == null)
			{
				fileName = GenerateTemporaryName();
			}

			var platformDependentTempFileDirectory = String.IsNullOrEmpty(tempFileDirectory) ? String.Empty : PathHelper.GetPlatformDependentPath(tempFileDirectory);

			var tempFileDirectoryPath = String.IsNullOrEmpty(platformDependentTempFileDirectory)
				? SessionTempDirectory
				: Path.Combine(SessionTempDirectory, platformDependentTempFileDirectory);

			var filePath = Path.Combine(tempFileDirectoryPath, fileName);

			//Если файл с переданным именем существует, кидает исключение.
			if (Exists(fileName, tempFileDirectory))
			{
				throw new InvalidOperationException(nameof(CreateTemporaryFile));
			}

			// The session root already exists from the static constructor. Subfolders are created
			// on demand.
			if (tempFileDirectory != null)
			{
				Directory.CreateDirectory(tempFileDirectoryPath);
			}

			try
			{
				//Создает временный файл.
				using (File.Create(filePath))
				{ }
			}
			catch
			{
				// Any failure to create the file is reported as InvalidOperationException carrying
				// the method name.
				throw new InvalidOperationException(nameof(CreateTemporaryFile));
			}

			result = new TemporaryFile(fileName, tempFileDirectoryPath, CalculateFileGuid(fileName, platformDependentTempFileDirectory));

			//Добавляет данный файл в общую коллекцию созданных во время сессии работы с библиотекой временных файлов.
			_files.TryAdd(result.Guid, result);

			// The handler removes the entry on dispose, so the same name can be created again
			// later.
			result.DisposeEvent += OnTemporaryFileDisposed;

			return result;
		}

		private static Guid CalculateFileGuid(string fileName, string tempFileDirectory)
		{
			var filePath = string.IsNullOrEmpty(tempFileDirectory)
				? fileName
				: $"{PathHelper.GetPlatformDependentPath(tempFileDirectory)}{Path.DirectorySeparatorChar}{fileName}";

			// The key depends only on the relative path characters, not on the session folder.
			return ShaHelper.GetCollectionHashAsGuid(filePath.ToCharArray());
		}

		#region Управляющие задачи для обеспечения удаления временных файлов старых неиспользующихся сессий
		
		private static async Task CleanupOldSessionFilesAsync()
		{
			// Only direct subfolders of the manager root are treated as sessions.
			var tempFilesSessionsDirectory = new DirectoryInfo(_managerDirectoryPath);
			
			foreach (var sessionDir in tempFilesSessionsDirectory.GetDirectories())
			{
				// ReSharper disable once AssignNullToNotNullAttribute
				if (SessionTempDirectory == sessionDir.FullName)
				{
					continue;
				}
				
				var lockingFilePath = Path.Combine(sessionDir.FullName, _lockingFileName);

				try
				{
					// A folder is deleted only if its lock file is missing or can be opened
					// exclusively. A running session holds it with FileShare.None, so the open
					// throws and that folder is skipped.
					if (File.Exists(lockingFilePath))
					{
						using (var fileStream = new FileStream(lockingFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
						{
							fileStream.Close();
						}
					}
				}
				catch
				{
					continue;
				}

				// Deletions run one after another, each awaited before the next folder is checked.
				await ExecuteAsync(() =>
				{
					try
					{
						// After Close has cancelled, this throws inside the try and is swallowed,
						// so the folder is kept.
						CancelTasksIfRequested();
						// ReSharper disable once PossibleNullReferenceException
						sessionDir.Delete(true);
					}
					catch
					{
						//ignore
					}

				}).ConfigureAwait(false);
			}
		}

		private static void OnTemporaryFileDisposed(TemporaryFile tempFile)
		{
			_files.TryRemove(tempFile.Guid, out _);
		}

		private static async Task ExecuteAsync(Action action, bool avoidIfCanceled = true)
		{
			if (avoidIfCanceled && _commonToken.IsCancellationRequested)
			{
				return;
			}

			var task = Task.Run(action, _commonToken);

			// Registered so Close can wait for it. It is removed only after a normal completion.
			_tasks.Add(task);
			await task.ConfigureAwait(false);
			_tasks.Remove(task);
		}

		private static async ValueTask<T> ExecuteAsync<T>(Func<T> func)
		{
			// After cancellation, default(T) is returned, which callers cannot tell apart from a
			// real result.
			if (_commonToken.IsCancellationRequested)
			{
				return default;
			}

			var task = Task.Run(func, _commonToken);

			_tasks.Add(task);
			var result = await task.ConfigureAwait(false);
			_tasks.Remove(task);

			return result;
		}

		private static void CancelTasksIfRequested()
		{
			if (_commonToken.IsCancellationRequested)
			{
				_commonToken.ThrowIfCancellationRequested();
			}
		}
		
		#endregion

		#endregion

		#endregion
	}
}
