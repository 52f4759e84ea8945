/*
 * Keeps a process-wide registry that maps lowercased file extensions to factory delegates and
 * plug-in assembly paths. The static constructor fills it by loading three plug-in DLLs that sit
 * beside this assembly and scanning their public types. Opening a file goes through a shared list
 * of opened documents, guarded by SyncDocuments. If an open document has an equal context it is
 * reused; otherwise a new instance is created, its abstract OpenDocument runs, and it is kept only
 * if that reports success. Every open adds to a per-instance reference count, and CloseDocument
 * subtracts from it, closing and dropping the document at zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Data;

using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.FilePreview.DocumentSharing
{
	/// <summary>
	/// Base for viewer-specific documents: subclasses implement opening, closing and the CAD
	/// queries, while this class handles creation, sharing and reference counting.
	/// </summary>
	public abstract class SharedDocument
	{
		#region Fields

		/// <summary>
		/// Lookups pass the output of Path.GetExtension, lowercased, which includes the leading
		/// dot. A registered extension is found only if the attribute declared it in that same
		/// form.
		/// </summary>
		static readonly Dictionary<string, SharedDocumentCreator> _sharedDocumentInstanceCreators = new Dictionary<string, SharedDocumentCreator>();
		/// <summary>
		/// Uses the same keys as the creator map and stores the path of the DLL whose scan produced
		/// that creator.
		/// </summary>
		static readonly Dictionary<string, string> _extensionToAssemblyMap = new Dictionary<string, string>();

		/// <summary>
		/// Guards the opened-document list and every instance's reference count. It is public so
		/// outside code can hold it while enumerating OpenedDocuments.
		/// </summary>
		public static object SyncDocuments = new object();
		/// <summary>
		/// Stays null until the openedDocuments getter first creates it.
		/// </summary>
		private static List<SharedDocument> _openedDocuments;

		#endregion

		#region Constructors

		/// <summary>
		/// Runs once, before any static member is first used. An exception here, such as a
		/// duplicate extension making Dictionary.Add throw, surfaces as a
		/// TypeInitializationException.
		/// </summary>
		static SharedDocument()
		{
			RegisterSharedDocumentImplementations();
		}

		private static void RegisterSharedDocumentImplementations()
		{
			// Plug-in paths are resolved against the folder of this assembly's file, not the
			// working directory. A DLL that is absent or fails to load just registers nothing.
			string assemblyDirectory = Path.GetDirectoryName(typeof(SharedDocument).Assembly.Location);
			RegisterSharedDocumentImplementationsInAssembly(Path.Combine(assemblyDirectory, "SelroLia.FilePreview.Cad.dll"));
			RegisterSharedDocumentImplementationsInAssembly(Path.Combine(assemblyDirectory, @"FilePreview\Inventor\SelroLia.FilePreview.Inventor.dll"));
			RegisterSharedDocumentImplementationsInAssembly(Path.Combine(assemblyDirectory, @"FilePreview\EDrawings\EDrawingsControl.dll"));
		}

		protected SharedDocument()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Возвращает имя dll с элементом просмотра для файла заданного формата.
		/// </summary>
		/// <param name="extension">Формат файла, для которого задано имя для его просмотра.</param>
		/// <returns>dll с элементом просмотра для файла заданного формата.</returns>
		/// <exception cref="ArgumentException">Исключение выброшенно, если переменная extension указывает на пустую строку.</exception>
		public static string GetFilePreviewControlAssemblyNameByExtension(string extension)
		{
			// Null or whitespace throws. Otherwise the extension is lowercased to match the
			// registry, and an unregistered one yields string.Empty rather than null.
			if (String.IsNullOrWhiteSpace(extension))
				throw new ArgumentException(nameof(extension));
			if (_extensionToAssemblyMap.TryGetValue(extension.ToLower(), out string assemblyName))
				return assemblyName;
			return string.Empty;
		}

		/// <summary>
		/// The subclass result is stored in IsDocumentOpened, and the open methods check that flag
		/// to decide whether the instance is kept in the shared list.
		/// </summary>
		private void OpenDocumentCore()
		{
			IsDocumentOpened = OpenDocument();
		}

		/// <summary>
		/// The flag is cleared only after the subclass close returns, so if CloseDocument throws,
		/// the document still counts as opened.
		/// </summary>
		private void CloseDocumentCore()
		{
			CloseDocument();
			IsDocumentOpened = false;
		}

		protected abstract bool OpenDocument();
		protected abstract void CloseDocument();

		public abstract CADObjectInfo FindCADObject(string searchString);
		public abstract object GetCADObjectPropertyValue(CADObjectInfo cadObjectInfo, CADObjectPropertyInfo cadObjectPropertyInfo);
		public abstract CADObjectPropertyInfo GetCADObjectPropertyValueWithUnit(CADObjectInfo cadObjectInfo, CADObjectPropertyInfo cadObjectPropertyInfo);
		public abstract CADVar[] GetVariables();
		public abstract CADStructureElementInfo[] GetStructureElements(string[] structureElementTypes);
		public abstract CADStructureElementTypeInfo[] GetStructureElementTypes();
		public abstract CADDim GetDimension(string searchString);
		public abstract CADRoughness GetRoughness(string searchString);
		public abstract CADObject GetCADObject(string searchString);
		public abstract InteractiveCADVersionInfo GetVersion();
		public abstract DataTable GetTable(CADObjectInfo cadObjectInfo);
		public abstract CadMeasure GetMeasure(string[] searchString, string measuredParameter);

		#endregion
		#region Подсистема регистрации объектов, поддерживающих интерфейс ISharedDocument

		/// <summary>
		/// The delegate type that a plug-in's marked static method must return; each call should
		/// produce a fresh document.
		/// </summary>
		public delegate SharedDocument SharedDocumentCreator();

		/// <summary>
		/// Регистрирует класс-фабрику, создающую SharedDocument для переданного расширения файла.
		/// </summary>
		/// <param name="regInfo">Информация о регистрации</param>
		/// <exception cref="ArgumentNullException">Исключение выброшенно, если переменная regInfo имеет нулевое значение.</exception>
		private static void RegisterSharedDocumentCreator(SharedDocumentRegistrationInfo regInfo)
		{
			if (regInfo == null)
				throw new ArgumentNullException(nameof(regInfo));

			// Each extension is lowercased before insertion. The Debug.Assert only fires in debug
			// builds, but in any build Dictionary.Add throws if two plug-ins declare the same
			// extension.
			foreach (var ext in regInfo.Extensions)
			{
				System.Diagnostics.Debug.Assert(!_sharedDocumentInstanceCreators.ContainsKey(ext.ToLower()));

				_sharedDocumentInstanceCreators.Add(ext.ToLower(), regInfo.Creator);
				_extensionToAssemblyMap.Add(ext.ToLower(), regInfo.AssemblyName);
			}
		}

		/// <summary>
		/// Создает экземпляр Shared-документа для переданного контекста
		/// </summary>
		/// <param name="fileContext">Контекст открываемого файла</param>
		/// <exception cref="ArgumentNullException">Исключение выброшенно, если переменая fileContext имеет нулевое значение.</exception>
		/// <exception cref="ArgumentException">Исключение выброшенно, если в fileContext лежит не корректный путь к файлу,
		/// либо это расширение просмотром не поддерживается.</exception>
		/// <exception cref="ArgumentNullException">Исключение выброшенно, если зарегистрированный для выбранного расширения класс фаброка
		/// возвращает нулевое значение объекта.</exception>
		private static SharedDocument CreateSharedDocumentInstance(FileContext fileContext)
		{
			if (fileContext == null)
				throw new ArgumentNullException(nameof(fileContext));

			// For example, "part.XYZ" gives ".XYZ", which becomes ".xyz" before the lookup; a path
			// without an extension is rejected.
			string ext = Path.GetExtension(fileContext.PathName);
			if (string.IsNullOrWhiteSpace(ext))
				throw new ArgumentException("ext is empty");
			ext = ext.ToLower();

			if (!_sharedDocumentInstanceCreators.TryGetValue(ext, out SharedDocumentCreator creator))
				throw new ArgumentException($"Creator don't registered for extension \"{ext}\"");

			SharedDocumentCreator c = creator;
			if (c == null)
				throw new ArgumentNullException("creator is null");

			SharedDocument doc = c();
			if (doc == null)
				throw new ArgumentNullException("incorrect creator");

			// The context is set before opening because FileName, ReadOnly and VirtualAssembly
			// read it, and a subclass's OpenDocument would fail on a null context.
			doc._context = fileContext;
			doc.OpenDocumentCore();

			return doc;
		}

		/// <summary>
		/// Находит все реализации SharedDocument в переданной сборке и регистрирует их фабричные классы.
		/// </summary>
		/// <param name="assemblyName">Путь к dll-файлу.</param>
		/// <exception cref="ArgumentException">Исключение выброшенно, если переменная указывает на пустую строку.</exception>
		private static void RegisterSharedDocumentImplementationsInAssembly(string assemblyName)
		{
			if (string.IsNullOrWhiteSpace(assemblyName))
				throw new ArgumentException("assemblyName");

			foreach (SharedDocumentRegistrationInfo regInfo in FindSharedDocumentImplementationsInAssembly(assemblyName))
				RegisterSharedDocumentCreator(regInfo);
		}

		/// <summary>
		/// Находит все реализации SharedDocument в переданной сборке и возвращает сведения для регистрации их фабричных классов.
		/// </summary>
		/// <param name="assemblyName">Путь к dll-файлу.</param>
		private static IEnumerable<SharedDocumentRegistrationInfo> FindSharedDocumentImplementationsInAssembly(string assemblyName)
		{
			// This is an iterator, so nothing runs until the caller enumerates it. A failing
			// Assembly.LoadFrom ends the sequence silently instead of throwing.
			if (string.IsNullOrWhiteSpace(assemblyName))
				yield break;

			Assembly asm;
			try
			{
				asm = Assembly.LoadFrom(assemblyName);
			}
			catch
			{
				yield break;
			}

			// Only public types are inspected. The attribute lookup passes inherit true, so a type
			// whose base class carries the attribute also qualifies.
			var types = asm.GetExportedTypes();
			foreach (var type in types)
			{
				string[] extensions = null;
				SharedDocumentCreator creator = null;

				var attr = type.GetCustomAttributes(typeof(SharedDocumentImplementationAttribute), true)
					.OfType<SharedDocumentImplementationAttribute>().FirstOrDefault();
				if (attr != null)
				{
					extensions = attr.Extensions;

					// GetMethods without FlattenHierarchy does not return static methods declared
					// on a base class, so each qualifying type needs its own marked method.
					var methodInfos = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
					foreach (var methodInfo in methodInfos)
					{
						// A method qualifies if it carries the creator attribute, returns
						// something assignable to SharedDocumentCreator and takes no parameters.
						// It is invoked right away during the scan, and if several qualify, the
						// last one found wins.
						if (methodInfo.GetCustomAttributes(typeof(GetSharedDocumentCreatorMethodAttribute), true).FirstOrDefault() != null &&
							typeof(SharedDocumentCreator).IsAssignableFrom(methodInfo.ReturnParameter.ParameterType))
						{
							ParameterInfo[] parameters = methodInfo.GetParameters();

							if (parameters == null || parameters.Length == 0)
								creator = (SharedDocumentCreator)methodInfo.Invoke(null, null);
						}
					}
				}

				// Types lacking either a non-empty extension list or a creator are skipped instead
				// of registered.
				if (extensions != null && extensions.Length > 0 && creator != null)
				{
					yield return new SharedDocumentRegistrationInfo(assemblyName, creator, extensions);
				}
			}
		}

		/// <summary>
		/// An immutable record whose constructor rejects a blank path, a null creator, or a null or
		/// empty extension array.
		/// </summary>
		private class SharedDocumentRegistrationInfo
		{
			public string AssemblyName { get; private set; }
			public string[] Extensions { get; private set; }
			public SharedDocumentCreator Creator { get; private set; }
			public SharedDocumentRegistrationInfo(string assemblyName, SharedDocumentCreator creator, string[] extensions)
			{
				if (string.IsNullOrWhiteSpace(assemblyName))
					throw new ArgumentException(nameof(assemblyName));
				if (creator == null)
					throw new ArgumentNullException(nameof(creator));
				if (extensions == null)
					throw new ArgumentNullException(nameof(extensions));
				if (extensions.Length == 0)
					throw new ArgumentException(nameof(extensions));

				AssemblyName = assemblyName;
				Extensions = extensions;
				Creator = creator;
			}
		}

		#endregion

		#region Документы Общие Методы

		// Множество открытых документов
		public static IList<SharedDocument> OpenedDocuments
		{
			// Returns the live list, not a copy; the lock covers only fetching the reference.
			// Enumerating it safely requires the caller to lock SyncDocuments.
			get { lock (SyncDocuments) return openedDocuments; }
		}

		// Множество открытых документов
		private static List<SharedDocument> openedDocuments
		{
			// The lazy creation here is not locked itself; every use in this class happens inside
			// lock (SyncDocuments).
			get
			{
				if (_openedDocuments == null)
					_openedDocuments = new List<SharedDocument>();

				return _openedDocuments;
			}
		}

		private FileContext _context;

		// Счётчик ссылок
		private int _count;

		/// <summary>
		/// Set by OpenDocumentCore and cleared by CloseDocumentCore; the open methods read it to
		/// tell whether the subclass open succeeded.
		/// </summary>
		protected bool IsDocumentOpened;

		/// <summary>
		/// These read the context, which is null between construction and the assignment made by
		/// the creating method.
		/// </summary>
		public string FileName { get { return _context.PathName; } }
		public Guid VirtualAssembly { get { return _context.VirtualAssembly; } }
		public bool ReadOnly { get { return _context.ReadOnly; } }

		public override int GetHashCode()
		{
			// Combines the runtime type with the context hash, matching Equals, which also
			// requires the same runtime type.
			return GetType().GetHashCode() ^ _context.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			// Значит объект нужного типа
			// Значит можем сравнивать
			SharedDocument objSharedDocument = (SharedDocument)obj;
			// Compares contexts with FileContext's == operator, whereas FindDocumentByContext uses
			// Equals.
			return (objSharedDocument._context == _context);
		}

		public override string ToString()
		{
			return _context.PathName;
		}

		/// <summary>
		/// Открыть документ по имени файла
		/// </summary>
		public static SharedDocument OpenDocument(string fileName, object context = null, bool readOnly = true)
		{
			// The file must exist on disk before any context is built or a lock taken.
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentException(Messages.CreateFileUnknownFileNameWarning);

			if (!File.Exists(fileName))
				throw new ArgumentException(String.Format(Messages.FileNotFoundMessageText, fileName));

			// Создаём контекст
			FileContext fileContext = new FileContext { PathName = fileName, Context = context, ReadOnly = readOnly };

			// Lookup, creation and counting all happen under one lock, so two threads opening the
			// same file cannot both create an instance.
			lock (SyncDocuments)
			{
				// Ищем в открытых
				SharedDocument sharedDocument = FindDocumentByContext(fileContext);

				// Создаём новый
				if (sharedDocument == null)
				{
					// Picks the implementation through the extension registry; unregistered
					// extensions throw ArgumentException.
					sharedDocument = CreateSharedDocumentInstance(fileContext);

					// A failed open makes the method return null and leaves the instance out of
					// the list, so CloseDocument is never reached for it.
					if (sharedDocument.IsDocumentOpened)
						openedDocuments.Add(sharedDocument);
					else
						sharedDocument = null;
				}

				// Reused and new documents both gain a reference: opening the same file twice
				// gives a count of 2, so one CloseDocument leaves it open.
				if (sharedDocument != null)
					++sharedDocument._count;

				return sharedDocument;
			}
		}

		/// <summary>
		/// Открыть документ T
		/// </summary>
		public static T OpenDocument<T>(string fileName, object context = null, bool readOnly = true) where T : SharedDocument, new()
		{
			// Unlike the non-generic overload, this one ignores the extension registry and
			// constructs T directly.
			if (string.IsNullOrWhiteSpace(fileName))
				throw new ArgumentException(nameof(fileName));

			if (!File.Exists(fileName))
				throw new ArgumentException(String.Format("File {0} not exists", fileName));

			FileContext fileContext = new FileContext { PathName = fileName, Context = context, ReadOnly = readOnly };

			return GetSharedDocument<T>(fileContext, s => s.OpenDocumentCore());
		}

		/// <summary>
		/// Открыть документ по контексту
		/// </summary>
		public static T OpenDocument<T>(FileContext fileContext) where T : SharedDocument, new()
		{
			if (string.IsNullOrWhiteSpace(fileContext.PathName))
				throw new ArgumentException("fileName");

			if (!File.Exists(fileContext.PathName))
				throw new ArgumentException(String.Format("File {0} not exists", fileContext.PathName));

			return GetSharedDocument<T>(fileContext, s => s.OpenDocumentCore());
		}

		/// <summary>
		/// Открыть документ по контексту
		/// </summary>
		public static T OpenVirtualDocument<T>(FileContext fileContext) where T : SharedDocument, new()
		{
			// Skips the file-existence check and instead requires the context's VirtualAssembly to
			// differ from Guid.Empty.
			if (fileContext.VirtualAssembly == Guid.Empty)
				throw new ArgumentException(nameof(fileContext.VirtualAssembly));

			return GetSharedDocument<T>(fileContext, s => s.OpenDocumentCore());
		}

		/// <summary>
		/// The callback lets the caller choose how a new T is opened; it must set IsDocumentOpened,
		/// as OpenDocumentCore does, or the instance is discarded.
		/// </summary>
		protected static T GetSharedDocument<T>(FileContext fileContext, Action<T> openDocument) where T : SharedDocument, new()
		{
			lock (SyncDocuments)
			{
				SharedDocument sharedDocument = FindDocumentByContext(fileContext);

				// A document with an equal context opened as a different type is not shared but
				// rejected.
				if (sharedDocument != null && !(sharedDocument is T))
					throw new InvalidOperationException("Открыто из другого средством просмотра");

				T t = sharedDocument as T;

				// Создаём новый
				if (t == null)
				{
					t = new T();
					t._context = fileContext;
					openDocument(t);

					if (t.IsDocumentOpened)
						openedDocuments.Add(t);
					else
						t = null;
				}

				if (t != null)
					++t._count;

				return t;
			}
		}

		/// <summary>
		/// Закрыть документ и освободить ресурсы
		/// </summary>
		public static void CloseDocument(SharedDocument sharedDocument)
		{
			lock (SyncDocuments)
			{
				// A null argument is ignored. Each successful open must be paired with exactly one
				// call here, because the close happens only when the count reaches zero.
				if (sharedDocument != null && --sharedDocument._count == 0)
				{
					if (sharedDocument.IsDocumentOpened)
						sharedDocument.CloseDocumentCore();

					// Removal happens even if the document was not marked opened, so a document at
					// zero is never left in the list.
					openedDocuments.Remove(sharedDocument);
				}
			}
		}

		/// <summary>
		/// Вернуть уже открытый документ по контексту
		/// </summary>
		public static SharedDocument FindDocumentByContext(FileContext context)
		{
			if (context == null)
				return null;

			// Monitor locks are re-entrant, so the open methods can call this while already
			// holding SyncDocuments.
			lock (SyncDocuments)
				return openedDocuments.FirstOrDefault(item => item._context.Equals(context));
		}
		#endregion
	}

	/// <summary>
	/// Атрибут предназначен для указания реализации SharedDocument
	/// Содержит коллекцию расширений
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class SharedDocumentImplementationAttribute : Attribute
	{
		#region Свойства
		/// <summary>
		/// Расширения файлов.
		/// </summary>
		public string[] Extensions { get; private set; } // массив расширений

		#endregion
		/// <summary>
		/// Конструктор класса
		/// </summary>
		/// <param name="extensions">Расширения файлов</param>
		/// <exception cref="ArgumentNullException">Исключение выброшенно, если переменная extensions равна нулю.</exception>
		/// <exception cref="ArgumentException">Исключение выброшенно, если переменная extensions указывает на пустой массив.</exception>
		public SharedDocumentImplementationAttribute(string[] extensions)
		{
			// Null or empty extension arrays are rejected when the attribute is constructed, which
			// happens when the scanner reads it through reflection.
			if (extensions == null)
				throw new ArgumentNullException(nameof(extensions));

			if (extensions.Length == 0)
				throw new ArgumentException(nameof(extensions));

			Extensions = extensions;
		}
	}
}
