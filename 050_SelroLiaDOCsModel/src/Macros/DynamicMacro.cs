/*
 * Compiles a macro's C# source texts with Roslyn into assembly and symbol bytes, then loads and
 * runs that assembly either in the current application domain or through MacroLoader.Manager,
 * keyed by the macro's Guid. Compile first folds AdditionalFiles into the sources and references,
 * parses and de-duplicates the trees, resolves references (including assemblies unpacked from
 * .nupkg files), emits to temporary files, reads the bytes back and deletes the files. Run,
 * RunAsync, GetEntryPoints and GetMacroProviderType call LoadAssembly, which compiles on demand,
 * so callers need not call Compile first. While a macro runs or is inspected, an AssemblyResolve
 * handler serves dependencies from References and from a cache that maps a dll file name to the
 * nupkg it came from. Clear and Dispose unload the loaded assembly and reset that state.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Basic.Reference.Assemblies;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using NuGet.Frameworks;
using NuGet.Packaging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Events;

using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Internal.Macros;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Model.Macros
{
    public class DynamicMacro : IDisposable, ICloneable, IEntryPointProvider
    {
        #region Fields

        #region Static

        /// <summary>
        /// Characters that may not appear in a file name on this platform; filled once by the
        /// static constructor and used by the Name setter so that a name can safely become part of
        /// temporary and .cs file names.
        /// </summary>
        private static readonly HashSet<char> _invalidNameChars;

        /// <summary>
        /// Static because Environment.CurrentDirectory is process-wide: every macro instance that
        /// changes it during compilation must hold this one lock.
        /// </summary>
        private static readonly object _currentDirectoryLock = new object();

        #endregion Static

        public const string DefaultCompilerVersion = "v4.0";
        public const string DevExpressVersion = "v24.2";

        /// <summary>
        /// Pause between attempts when reading or deleting temporary files; with seven attempts
        /// there are at most six pauses, so a file that stays locked costs about 1.8 seconds before
        /// the last error is raised.
        /// </summary>
        private const int _millisecondsTimeout = 300;
        private const byte _actionRetryCount = 7;

        /// <summary>
        /// Diagnostic ids that the compilation options map to ReportDiagnostic.Suppress, so they
        /// never reach the CompilationResult.
        /// </summary>
        private readonly string[] _suppressableWarnings = { "CS0108", "CS1701" };

        private string _name;

        /// <summary>
        /// Emitted assembly bytes; IsCompiled is true only while this is non-empty, and a failed or
        /// reset compile leaves it null.
        /// </summary>
        private byte[] _rawAssembly;
        private byte[] _rawSymbols = null;
        /// <summary>
        /// Set only when the macro runs in the current domain; otherwise the loader holds the
        /// assembly under Guid and this stays null.
        /// </summary>
        private Assembly _assembly;

        private bool _useCurrentDomain;

        private HashSet<string> _tempFiles = new HashSet<string>();

        /// <summary>
        /// Created on first use; Clear checks IsValueCreated so that clearing a macro never builds
        /// a resolver just to empty it.
        /// </summary>
        private readonly Lazy<MacroNupkgResolver> _nupkgResolver = new Lazy<MacroNupkgResolver>(() => new MacroNupkgResolver(), LazyThreadSafetyMode.ExecutionAndPublication);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicMacro"/> class.
        /// </summary>
        public DynamicMacro() : this(false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicMacro"/> class.
        /// </summary>
        /// <param name="useCurrentDomain">Указывает, что этот макрос можно выполнять в главном домене приложения.</param>
        protected DynamicMacro(bool useCurrentDomain) : this(Guid.NewGuid(), useCurrentDomain)
        {
        }

        /// <summary>
        /// Создает копию макроса <see cref="DynamicMacro"/>.
        /// </summary>
        public DynamicMacro(DynamicMacro source)
        {
            // Copies the Guid, the source and reference lists (as new lists holding the same
            // items), the compiled bytes and the loaded assembly; Name, AdditionalFiles,
            // InnerReferences and DebugMode keep their defaults. Because the Guid is shared,
            // disposing or clearing either copy unloads the assembly registered for both.
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            Guid = source.Guid;

            SourceCodes = source.SourceCodes.ToList();
            References = source.References.ToList();

            _rawAssembly = source._rawAssembly;
            _rawSymbols = source._rawSymbols;
            _assembly = source._assembly;

            _useCurrentDomain = source._useCurrentDomain;
            UseConvertResult = source.UseConvertResult;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicMacro"/> class.
        /// </summary>
        internal DynamicMacro(Guid guid, bool useCurrentDomain)
        {
            Guid = guid;
            _useCurrentDomain = useCurrentDomain;
            UseConvertResult = true;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// The finalizer passes false, so only temporary files are removed; unloading through
        /// MacroLoader.Manager happens only on an explicit Dispose.
        /// </summary>
        ~DynamicMacro()
        {
            Dispose(false);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Temporary files are removed on both paths, while unloading touches the shared loader and
        /// runs only when disposing, only for macros outside the current domain, and only if
        /// something is loaded under this Guid.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DisposeTempFiles();

            if (disposing && !UseCurrentDomain && MacroLoader.Manager.IsLoaded(Guid))
                MacroLoader.Manager.Unload(Guid);
        }

        /// <summary>
        /// Deletion errors are ignored per file so one locked file does not stop the rest; setting
        /// the set to null makes a second call return at once.
        /// </summary>
        private void DisposeTempFiles()
        {
            if (_tempFiles == null)
                return;

            foreach (var path in _tempFiles)
            {
                try
                {
                    if (File.Exists(path))
                        File.Delete(path);
                }
                catch { }
            }

            _tempFiles = null;
        }

        #endregion

        #region Properties

        #region Public

        /// <summary>
        /// Получает идентификатор макроса.
        /// </summary>
        public Guid Guid { get; }

        /// <summary>
        /// Возвращает или задает название макроса.
        /// </summary>
        public string Name
        {
            get => _name;
            // Strips every invalid file-name character instead of rejecting the value; for example
            // "Q1/Q2" becomes "Q1Q2". A null value is kept as null, which later makes temporary
            // names random and the main source fall back to a generated name.
            set
            {
                if (value == null)
                {
                    _name = null;
                    return;
                }

                var nameBuilder = new StringBuilder(value.Length);

                foreach (var c in value)
                {
                    if (_invalidNameChars.Contains(c))
                        continue;

                    nameBuilder.Append(c);
                }

                _name = nameBuilder.ToString();
            }
        }

        /// <summary>
        /// Указывает, был ли скомпилирован макрос.
        /// </summary>
        public bool IsCompiled => !_rawAssembly.IsNullOrEmpty();

        /// <summary>
        /// Возвращает результат компиляции.
        /// </summary>
        public CompilationResult CompilationResult { get; private set; }

        /// <summary>
        /// Указывает, что макрос можно выполнять в главном домене приложения.
        /// </summary>
        public bool UseCurrentDomain
        {
            // On a web server the getter reports true whatever was set, so loading, running and
            // unloading all take the current-domain path there.
            get => _useCurrentDomain || ServerConnection.IsWebServer;
            set => _useCurrentDomain = value;
        }

        /// <summary>
        /// Указывает, что после выполнения макроса объекты, наследующие интерфейс <see cref="IMacroResult"/> будут преобразованы в соответствующие значения.
        /// </summary>
        public bool UseConvertResult { get; set; }

        #endregion

        #region Protected

        /// <summary>
        /// Возвращает список скриптов макроса.
        /// </summary>
        public List<SourceCode> SourceCodes { get; } = new List<SourceCode>();

        /// <summary>
        /// Возвращает список ссылок, нужных для компиляции макроса.
        /// </summary>
        public List<string> References { get; } = new List<string>();

        /// <summary>
        /// Baseline references that Clear puts back into References after emptying it.
        /// </summary>
        protected List<string> InnerReferences { get; } = new List<string>();

        /// <summary>
        /// Возвращает список файлов, хранимых на компьютере, которые будут включены как в проект, так и в готовый макрос.
        /// </summary>
        public List<FileObject> AdditionalFiles { get; } = new List<FileObject>();

        #endregion

        #region Static

        /// <summary>
        /// Устаревший параметр.
        /// </summary>
        [Obsolete("Use ExecutionPlace")]
        public static bool IsDefineServer
        {
            // Maps onto the shared ExecutionPlace: true selects Server and false selects
            // WinFormsClient, so any other place reads back as false.
            get => ExecutionPlace == ExecutionPlace.Server;
            set => ExecutionPlace = value ? ExecutionPlace.Server : ExecutionPlace.WinFormsClient;
        }

        /// <summary>
        /// Определяет область выполнения макроса.
        /// </summary>
        public static ExecutionPlace ExecutionPlace { get; set; }

        #endregion

        /// <summary>
        /// Указывает, что ассемблер макроса должен быть скомпилирован в режиме дебаггинга.
        /// </summary>
        public bool DebugMode { get; set; }

        private MacroNupkgResolver NupkgResolver => _nupkgResolver.Value;

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Добавляет сборку в список ссылок, нужных для компиляции макроса.
        /// </summary>
        /// <param name="reference">Сборка.</param>
        public void AddReference(string reference)
        {
            // Null, empty or whitespace-only values are rejected; duplicates are dropped with an
            // ordinal, case-sensitive comparison, so "A.dll" and "a.dll" can both be kept.
            if (string.IsNullOrWhiteSpace(reference))
                throw new ArgumentNullException(nameof(reference));

            if (!References.Contains(reference))
                References.Add(reference);
        }

        /// <summary>
        /// Очищает все данные в клиентском макросе
        /// </summary>
        public virtual void Clear()
        {
            // Only a compiled macro can have anything loaded, so unloading and resetting the bytes
            // is skipped otherwise; AdditionalFiles are left in place.
            if (IsCompiled)
            {
                if (!UseCurrentDomain && MacroLoader.Manager.IsLoaded(Guid))
                    MacroLoader.Manager.Unload(Guid);

                _rawAssembly = null;
                _rawSymbols = default;
                _assembly = null;
            }

            if (_nupkgResolver.IsValueCreated)
                NupkgResolver.ClearCachedNupkgs();

            CompilationResult = null;

            SourceCodes.Clear();
            References.Clear();
            // References is reset to the InnerReferences baseline rather than left empty.
            References.AddRange(InnerReferences);
        }

        public virtual CompilationResult Compile()
        {
            return ForceCompile();
        }

        #endregion

        #region Private

        /// <summary>
        /// Clearing the previous result first means a compile that throws leaves CompilationResult
        /// null instead of stale.
        /// </summary>
        private CompilationResult ForceCompile()
        {
            CompilationResult = null;

            // AdditionalFiles must be merged before the empty check, because .cs additional files
            // may be the only sources.
            AddFiles();

            if (SourceCodes.Count == 0)
                throw new InvalidOperationException(Resources.Strings.Messages.MissingCompilationCodeError);

            // The main source is the first entry without a Source name, or the first entry when
            // all are named; it is given a file name so that diagnostics and embedded texts have a
            // path to refer to.
            var mainSourceCode = SourceCodes.FirstOrDefault(sc => string.IsNullOrEmpty(sc.Source))
                ?? SourceCodes.First();

            if (string.IsNullOrEmpty(mainSourceCode.Source))
                mainSourceCode.Source = GetSourceCodeCsFileName();

            var utf8Encoding = Encoding.UTF8;

            // Parsing happens before the directory lock is taken, so only the reference lookup and
            // emit run under it.
            var sortedSourceCodes = GetSourceCodesWhereMainIsFirst(mainSourceCode);

            var trees = GetSyntaxTreesBySourceCodes(sortedSourceCodes, utf8Encoding);

            var filePaths = GetCompilationFilePaths();

            Monitor.Enter(_currentDirectoryLock);
            var originalWorkingDirectory = Environment.CurrentDirectory;

            try
            {
                // References given as bare file names are looked up relative to the current
                // directory in GetReferences, so it is pointed at this assembly's folder for the
                // duration; the previous directory is restored in the finally block.
                Environment.CurrentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                var compilation = GetCompilation(trees.Select(st => st.Tree), System.IO.Path.GetFileName(filePaths.tempAssemblyPath));

                var emitResult = GetEmitResult(compilation, utf8Encoding, filePaths);

                // The old bytes are dropped before the outcome is known, so a failing recompile
                // leaves the macro uncompiled rather than keeping the previous assembly.
                _rawAssembly = null;
                _rawSymbols = null;
                _assembly = null;

                var result = GetCompilationResultByEmitResult(emitResult, trees);

                if (!result.HasErrors)
                {
                    // The streams written by GetEmitResult are already closed when it returns, so
                    // the files can be read back here; the bytes are kept only when there are no
                    // errors.
                    _rawAssembly = TryReadFile(filePaths.tempAssemblyPath);
                    _rawSymbols = TryReadFile(filePaths.tempSymbolsPath);
                }

                CompilationResult = result;

                return result;
            }
            finally
            {
                // Restoring the directory sits in an inner try so that the lock is released even
                // if the restore throws; the temporary files are deleted after the lock is
                // released, with retries.
                try
                {
                    Environment.CurrentDirectory = originalWorkingDirectory;
                }
                finally
                {
                    Monitor.Exit(_currentDirectoryLock);
                }
                DeleteFiles(filePaths.tempAssemblyPath, filePaths.tempSymbolsPath);
            }
        }

        /// <summary>
        /// Returns the live SourceCodes list when the main entry is missing, absent or already
        /// first; otherwise a reordered copy, so the order of SourceCodes itself is never changed.
        /// For entries [A, B, M] with M as main the result is [M, A, B].
        /// </summary>
        private List<SourceCode> GetSourceCodesWhereMainIsFirst(SourceCode mainSourceCode)
        {
            if (mainSourceCode == null)
                return SourceCodes;

            var mainSourceIndex = SourceCodes?.IndexOf(mainSourceCode);

            if (!(mainSourceIndex > 0))
                return SourceCodes;

            var sortedCodes = new List<SourceCode>(SourceCodes);
            sortedCodes.Remove(mainSourceCode);
            sortedCodes.Insert(0, mainSourceCode);

            return sortedCodes;
        }

        /// <summary>
        /// DebugMode picks the Debug optimization level, otherwise Release; the output is always a
        /// library.
        /// </summary>
        private CSharpCompilationOptions GetCompilationOptions()
        {
            var optimize = DebugMode
                ? OptimizationLevel.Debug
                : OptimizationLevel.Release;

            return new CSharpCompilationOptions(
                OutputKind.DynamicallyLinkedLibrary,
                optimizationLevel: optimize)
            .WithSpecificDiagnosticOptions(_suppressableWarnings
                .ToDictionary(sw => sw, _ => ReportDiagnostic.Suppress));
        }

        /// <summary>
        /// Preprocessor symbols come from the shared ExecutionPlace and from DebugMode, so macro
        /// code can use #if to branch on where it runs.
        /// </summary>
        private ParseOptions GetParseOptions()
        {
            var defines = new List<string>(2);

            var defineOption = ExecutionPlace.GetDefineOption();
            if (!string.IsNullOrEmpty(defineOption))
                defines.Add(defineOption);

            if (DebugMode)
                defines.Add("DEBUG");

            return CSharpParseOptions.Default.WithPreprocessorSymbols(defines);
        }

        private EmitResult GetEmitResult(
            CSharpCompilation compilation,
            Encoding encoding,
            (string tempAssemblyPath, string tempSymbolsPath) compilationFilePaths)
        {
            // Portable PDB symbols are written to the temporary .pdb path, which is also recorded
            // inside the assembly.
            var emitOpt = new EmitOptions(
                debugInformationFormat: DebugInformationFormat.PortablePdb,
                pdbFilePath: compilationFilePaths.tempSymbolsPath,
                instrumentationKinds: default(ImmutableArray<InstrumentationKind>));

            // Both streams are declared with using var, so they are flushed and closed when this
            // method returns, before ForceCompile reads the files.
            using var assemblyStream = new FileStream(compilationFilePaths.tempAssemblyPath, FileMode.Create, FileAccess.Write);
            using var symbolsStream = new FileStream(compilationFilePaths.tempSymbolsPath, FileMode.Create, FileAccess.Write);

            // Every entry of SourceCodes is embedded in the PDB under its Source name, so a
            // debugger can show the macro text without a file on disk.
            var embeddedTexts = new List<EmbeddedText>(SourceCodes.Count);
            foreach (var source in SourceCodes)
            {
                var bytes = encoding.GetBytes(source.Code);
                var st = SourceText.From(bytes, bytes.Length, encoding, canBeEmbedded: true);
                embeddedTexts.Add(EmbeddedText.FromSource(source.Source, st));
            }

            var emitResult = compilation.Emit(
                assemblyStream,
                symbolsStream,
                options: emitOpt,
                embeddedTexts: embeddedTexts);

            // Diagnostics are read from the returned EmitResult, not from the streams.
            assemblyStream.Seek(0, SeekOrigin.Begin);
            symbolsStream.Seek(0, SeekOrigin.Begin);

            return emitResult;
        }

        private CSharpCompilation GetCompilation(IEnumerable<SyntaxTree> syntaxTrees, string assemblyName)
        {
            var references = GetReferences();
            var compilationOptions = GetCompilationOptions();

            var compilation = CSharpCompilation.Create(
                assemblyName, syntaxTrees, references, compilationOptions);

            return compilation;
        }

        private CompilationResult GetCompilationResultByEmitResult(
            EmitResult emitResult,
            List<SourceSyntaxTree> trees)
        {
            var elements = new List<CompilationResultElement>(emitResult.Diagnostics.Length);
            var errors = emitResult.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error || d.Severity == DiagnosticSeverity.Warning);
            var mainSourceCode = SourceCodes.First();

            foreach (var diagnostic in errors)
            {
                var element = ConvertDiagnosticToCompilationResultElement(diagnostic);
                element.CodeSource = trees.FirstOrDefault(tr => tr.Tree == diagnostic.Location.SourceTree)?.Source ?? string.Empty;

                if (element.CodeSource.Length > 0)
                    element.IsMainSourceCode = element.CodeSource == mainSourceCode.Source;

                elements.Add(element);
            }

            if (elements.Count == 0)
                return new CompilationResult();

            return (CompilationResult)elements
                .OrderBy(e => e.IsWarning)
                .ThenBy(e => e.Line)
                .ToList();
        }

        /// <summary>
        /// Resolves the file of the assembly that defines T, so the runtime core library and the
        /// macro API assembly are always referenced.
        /// </summary>
        private static MetadataReference GetMetadataReference<T>() => MetadataReference.CreateFromFile(typeof(T).Assembly.Location);

        /// <summary>
        /// The eight listed framework assemblies are always appended to the user's references. Each
        /// name is then tried in a fixed order: .nupkg extraction, an already loaded non-dynamic
        /// assembly with the same file name, the DevExpress version-adjusted path, the current
        /// directory, and the runtime directory. A name found nowhere is skipped, so a missing
        /// reference shows up as compile errors rather than an exception here.
        /// </summary>
        private List<MetadataReference> GetReferences()
        {
            var sourceReferences = new List<string>(References)
            {
                "System.dll",
                "System.Core.dll",
                "System.Xml.dll",
                "Microsoft.CSharp.dll",
                "System.Drawing.dll",
                "System.Dynamic.Runtime.dll",
                "System.Threading.Tasks.Extensions.dll",
                "Microsoft.Bcl.AsyncInterfaces.dll"
            };

            // Referencing the client UI assembly brings in its common assembly as well, unless
            // that is already listed.
            if (sourceReferences.Contains("SelroLia.DOCs.UI.Client.dll", StringComparer.OrdinalIgnoreCase) &&
                !sourceReferences.Contains("SelroLia.DOCs.UI.Client.Common.dll", StringComparer.OrdinalIgnoreCase))
            {
                sourceReferences.Add("SelroLia.DOCs.UI.Client.Common.dll");
            }

            var result = new List<MetadataReference>
            {
                GetMetadataReference<object>(),
                GetMetadataReference<MacroProvider>()
            };

            var runtimeDirectoryPath = RuntimeEnvironment.GetRuntimeDirectory();
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var sourceReference in sourceReferences)
            {
                if (sourceReference.EndsWith(".nupkg", StringComparison.OrdinalIgnoreCase))
                {
                    AppendReferenceNupkg(sourceReference, result);
                    continue;
                }

                Assembly referenceAssembly = loadedAssemblies
                    .FirstOrDefault(a => !a.IsDynamic && System.IO.Path.GetFileName(a.Location)
                    .Equals(sourceReference, StringComparison.OrdinalIgnoreCase));

                if (referenceAssembly != null)
                {
                    result.Add(MetadataReference.CreateFromFile(referenceAssembly.Location));
                    continue;
                }

                // The adjusted path is lower-cased before the existence check, so on a
                // case-sensitive file system a file matches only when its name is stored in lower
                // case.
                var dxPath = MacroDependencyFinder.ReplaceDevExpressVersion(sourceReference).ToLower();
                if (File.Exists(dxPath))
                {
                    result.Add(MetadataReference.CreateFromFile(dxPath));
                    continue;
                }

                var currentDirectoryPath = System.IO.Path.Combine(Environment.CurrentDirectory, sourceReference);
                if (File.Exists(currentDirectoryPath))
                {
                    result.Add(MetadataReference.CreateFromFile(currentDirectoryPath));
                    continue;
                }

                var dllPath = System.IO.Path.Combine(runtimeDirectoryPath, sourceReference);
                if (File.Exists(dllPath))
                    result.Add(MetadataReference.CreateFromFile(dllPath));
            }

            return result;
        }

        /// <summary>
        /// Does nothing when the package cannot be read or has no compatible dll. On success the
        /// dll is referenced from memory and its file name is cached against the package path,
        /// which is how OnAssemblyResolve later finds the package. A package targeting .NET
        /// Standard 2.0 or lower also brings in the netstandard reference set so its types bind.
        /// </summary>
        private void AppendReferenceNupkg(string sourceReference, List<MetadataReference> referencesList)
        {
            var (stream, packagePath, isDotNetStandard) = NupkgResolver.ExtractAssemblyFromNupkg(sourceReference);

            if (stream == null)
                return;

            using (stream)
            {
                referencesList.Add(MetadataReference.CreateFromStream(stream));
                NupkgResolver.AddOrUpdateNupkgToCache(packagePath, sourceReference);

                if (isDotNetStandard)
                    referencesList.AddRange(NetStandard20.References.All);
            }
        }

        /// <summary>
        /// A .dll or .nupkg additional file is added to References by its local path; a .cs file
        /// becomes a source named after the file object. Every other extension is ignored.
        /// </summary>
        private void AddFiles()
        {
            var files = AdditionalFiles;

            if (files.IsNullOrEmpty())
                return;

            FileReference.GetHeadRevision(files);

            foreach (var fileObject in files)
            {
                var (extension, dllExtension, nupkgExtension, cSharpExtension) = (fileObject.Class.Extension, "dll", "nupkg", "cs");

                if (extension.Equals(dllExtension, StringComparison.OrdinalIgnoreCase)
                    || extension.Equals(nupkgExtension, StringComparison.OrdinalIgnoreCase))
                {
                    if (!References.Contains(fileObject.LocalPath))
                        References.Add(fileObject.LocalPath);
                    continue;
                }

                if (extension.Equals(cSharpExtension, StringComparison.OrdinalIgnoreCase))
                {
                    // An entry from an earlier compile is replaced, so a revised file does not stay twice.
                    var fileSourceName = (string)fileObject.Name;
                    SourceCodes.RemoveAll(sc => sc.Source != null && sc.Source == fileSourceName);
                    SourceCodes.Add(new SourceCode(File.ReadAllText(fileObject.LocalPath), fileSourceName));
                    continue;
                }
            }
        }

        /// <summary>
        /// Each path is deleted separately with retries; a path that does not exist is not an
        /// error.
        /// </summary>
        private static void DeleteFiles(params string[] filePaths)
        {
            if (filePaths == null || filePaths.Length == 0)
                return;

            foreach (var filePath in filePaths)
                DeleteFileCore(filePath);
        }

        /// <summary>
        /// Tries up to seven times with a pause between attempts. On the last failure of an IO or
        /// access error the locking processes are looked up: if any are found, an
        /// InvalidOperationException naming them (for example "a, b") is thrown with the original
        /// error inside; otherwise the original exception is rethrown.
        /// </summary>
        private static void DeleteFileCore(string filePath)
        {
            for (byte i = 0; i < _actionRetryCount; i++)
            {
                try
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                    break;
                }
                catch (Exception ex)
                {
                    if (i < _actionRetryCount - 1)
                    {
                        Thread.Sleep(_millisecondsTimeout);
                        continue;
                    }

                    if (ex is IOException || ex is UnauthorizedAccessException)
                    {
                        var lockerProcesses = FileLockInspector.GetFileLockingProcesses(filePath);

                        if (lockerProcesses.Count > 0)
                        {
                            var processesString = string.Join(", ", lockerProcesses.Select(p => p.ProcessName));
                            throw new InvalidOperationException(string.Format(
                                lockerProcesses.Count == 1 ? Resources.Strings.Messages.FileLockedByProcess : Resources.Strings.Messages.FileLockedByProcesses,
                                processesString), ex);
                        }
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Roslyn lines are zero-based, so one is added to match editor numbering. The severity is
        /// cast by numeric value, so the two enums must keep matching values.
        /// </summary>
        private static CompilationResultElement ConvertDiagnosticToCompilationResultElement(Diagnostic diagnostic)
        {
            return new CompilationResultElement(
                diagnostic.Location.GetLineSpan().StartLinePosition.Line + 1,
                diagnostic.Id, diagnostic.GetMessage())
            {

                Severity = (CompilationResultElementSeverity)diagnostic.DefaultSeverity
            };
        }

        /// <summary>
        /// For Name "Report" this gives "Report.cs", and "Report.cs" stays as it is; with no Name a
        /// fixed generated name is used.
        /// </summary>
        private string GetSourceCodeCsFileName()
        {
            const string csExtension = ".cs";

            var cSharpName = string.IsNullOrEmpty(Name) ? "GeneratedСode" : Name;

            if (!cSharpName.EndsWith(csExtension, StringComparison.OrdinalIgnoreCase))
                cSharpName += csExtension;

            return cSharpName;
        }

        /// <summary>
        /// The SHA-1 checksum is stored with each text for the debugger. A tree equivalent to one
        /// already kept is dropped, so the same code listed twice compiles once; diagnostics then
        /// map only to the Source of the first copy. The check compares each new tree against all
        /// kept ones.
        /// </summary>
        private List<SourceSyntaxTree> GetSyntaxTreesBySourceCodes(IEnumerable<SourceCode> sourceCodes, Encoding encoding)
        {
            var parseOptions = GetParseOptions();
            var trees = new List<SourceSyntaxTree>();

            foreach (var sourceCode in sourceCodes)
            {
                var sourceText = SourceText.From(sourceCode.Code, encoding, SourceHashAlgorithm.Sha1);
                var parsedSyntaxTree = SyntaxFactory.ParseSyntaxTree(sourceText, parseOptions, sourceCode.Source);

                if (trees.All(syntaxTree => !syntaxTree.Tree.IsEquivalentTo(parsedSyntaxTree)))
                    trees.Add(new SourceSyntaxTree(parsedSyntaxTree, sourceCode.Source));
            }

            return trees;
        }

        /// <summary>
        /// Repeats until neither the .dll nor the .pdb path exists in the temp folder. A named
        /// macro uses its name plus the current ticks, and from the second attempt on the attempt
        /// number is appended, as in "Report(ticks)1". A name of 260 characters or more falls back
        /// to a random name, as does a macro without a name.
        /// </summary>
        private (string tempAssemblyPath, string tempSymbolsPath) GetCompilationFilePaths()
        {
            (string tempAssemblyPath, string tempSymbolsPath) tempFilePaths = (string.Empty, string.Empty);
            var attemptNumber = 0;

            do
            {
                string tempFileName;

                if (string.IsNullOrWhiteSpace(_name))
                {
                    tempFileName = System.IO.Path.GetRandomFileName();
                }
                else
                {
                    tempFileName = $"{_name}({DateTime.Now.Ticks})";

                    if (attemptNumber > 0)
                        tempFileName += attemptNumber.ToString();

                    if (tempFileName.Length >= 260)
                        tempFileName = System.IO.Path.GetRandomFileName();
                }

                tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), tempFileName);

                tempFilePaths.tempAssemblyPath = tempFileName + ".dll";
                tempFilePaths.tempSymbolsPath = tempFileName + ".pdb";

                attemptNumber++;
            }
            while (File.Exists(tempFilePaths.tempAssemblyPath) || File.Exists(tempFilePaths.tempSymbolsPath));

            return tempFilePaths;
        }

        /// <summary>
        /// Пытается открыть файл.
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <returns>Байты файла или <see langword="null" />, если не получается открыть.</returns>
        private static byte[] TryReadFile(string path)
        {
            // Counts down so that i reaches zero on the seventh attempt; only then are
            // missing-file, access and IO errors rethrown, while earlier failures pause and retry.
            for (int i = _actionRetryCount - 1; i >= 0; i--)
            {
                try
                {
                    return File.ReadAllBytes(path);
                }
                catch (FileNotFoundException)
                {
                    if (i == 0)
                        throw;
                }
                catch (UnauthorizedAccessException)
                {
                    if (i == 0)
                        throw;
                }
                catch (IOException)
                {
                    if (i == 0)
                        throw;
                }
                Thread.Sleep(_millisecondsTimeout);
            }

            return Array.Empty<byte>();
        }

        #endregion

        #region Run Macro

        /// <summary>
        /// Выполняет макрос.
        /// </summary>
        public object Run(MacroContext context) => Run(context, null);

        /// <summary>
        /// Выполняет макрос.
        /// </summary>
        public Task<object> RunAsync(MacroContext context, CancellationToken token = default) => RunAsync(context, null, default, token);

        /// <summary>
        /// Выполняет метод, указанный контекстом выполнения макроса.
        /// </summary>
        public object Run(MacroContext context, string entryPoint, params object[] args)
        {
            // Compiles on demand and throws MacroCompileException if that fails, so the loader
            // never receives an uncompiled macro.
            LoadAssembly(true);

            try
            {
                // The handler is attached to the whole current domain only while the macro runs,
                // so dependencies from References and nupkgs can load; a macro outside the current
                // domain gets null and is found by Guid, and GetCodeLine lets the loader show
                // source around a failing line.
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                return MacroLoader.Manager.RunMacro(Guid, UseCurrentDomain ? _assembly : null,
                    context, entryPoint, args, UseConvertResult, GetCodeLine);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            }
        }

        /// <summary>
        /// Выполняет метод, указанный контекстом выполнения макроса.
        /// </summary>
        public async Task<object> RunAsync(MacroContext context, string entryPoint, object[] args, CancellationToken token = default)
        {
            LoadAssembly(true);

            try
            {
                // Because the handler is removed in finally after the await, it stays attached for
                // the whole asynchronous run, not just until the first suspension.
                AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
                return await MacroLoader.Manager.RunMacroAsync(Guid, UseCurrentDomain ? _assembly : null,
                    context, entryPoint, args, UseConvertResult, GetCodeLine, token).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            }
        }

        #endregion

        #region GetCodeLine

        private string GetCodeLine(string source, int number)
        {
            if (number <= 0)
                return null;

            var code = SourceCodes.FirstOrDefault(sc => string.Equals(sc.Source, source, StringComparison.OrdinalIgnoreCase))
                ?? SourceCodes.FirstOrDefault();

            var lines = code?.Code?.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            if (lines == null || lines.Length < number)
                return null;

            var result = new StringBuilder();

            AppendCodeLine(result, lines, number - 3);
            AppendCodeLine(result, lines, number - 2);

            result.Append(number).Append(" -> ").Append(lines[number - 1]).AppendLine();

            AppendCodeLine(result, lines, number);
            AppendCodeLine(result, lines, number + 1);

            return result.ToString();
        }

        private static void AppendCodeLine(StringBuilder builder, string[] lines, int index)
        {
            if (index < 0 || index >= lines.Length)
                return;

            builder.Append(index + 1).Append("    ").Append(lines[index]).AppendLine();
        }

        #endregion

        #region LoadAssembly

        /// <summary>
        /// Returns false, or throws when throwOnError is set, if compiling fails. The exception
        /// names the macro, or lists the Source names when it has no Name; a MacroCompileException
        /// thrown by Compile passes through unchanged, while any other exception is wrapped. A
        /// compiled macro is not compiled again.
        /// </summary>
        private bool LoadAssembly(bool throwOnError)
        {
            if (!IsCompiled)
            {
                try
                {
                    var result = Compile();

                    if (result.HasErrors)
                    {
                        if (throwOnError)
                            throw new MacroCompileException(string.IsNullOrWhiteSpace(_name) ? string.Join(Environment.NewLine, SourceCodes.Select(sc => sc.Source)) : _name, result);

                        return false;
                    }
                }
                catch (MacroCompileException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    if (throwOnError)
                        throw new MacroCompileException(string.IsNullOrWhiteSpace(_name) ? string.Join(Environment.NewLine, SourceCodes.Select(sc => sc.Source)) : _name, ex);

                    return false;
                }
            }

            if (UseCurrentDomain)
            {
                // Loading into the current domain is serialised under the lock object obtained for
                // this Guid; the null check inside it means only the first caller loads the bytes
                // into this instance.
                using (CompileSync.Lock(Guid, out var syncLocker))
                {
                    lock (syncLocker)
                    {
                        if (_assembly == null)
                            _assembly = AppDomain.CurrentDomain.Load(_rawAssembly, _rawSymbols);
                    }
                }
            }
            else if (!MacroLoader.Manager.IsLoaded(Guid))
            {
                MacroLoader.Manager.LoadAssembly(Guid, _rawAssembly, _rawSymbols);
            }

            return true;
        }

        /// <summary>
        /// Gives null instead of throwing when the macro cannot be compiled; the lookup goes
        /// through the loader or the local assembly depending on UseCurrentDomain.
        /// </summary>
        public Type GetMacroProviderType()
        {
            if (!LoadAssembly(false))
                return null;

            return !UseCurrentDomain
                ? MacroLoader.Manager.GetMacroProviderType(Guid)
                : MacroManager.GetMacroProviderType(_assembly);
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Builds the copy through the copy constructor, so the clone shares this macro's Guid and
        /// compiled bytes.
        /// </summary>
        public virtual DynamicMacro Clone() => new DynamicMacro(this);

        object ICloneable.Clone() => Clone();

        #endregion

        #region IEntryPointProvider

        /// <summary>
        /// A macro that does not compile yields an empty sequence; the resolve handler is attached
        /// only while the entry points are being read.
        /// </summary>
        public IEnumerable<IEntryPoint> GetEntryPoints()
        {
            if (!LoadAssembly(false))
                return Array.Empty<IEntryPoint>();

            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            try
            {
                return UseCurrentDomain
                    ? MacroManager.GetEntryPoints(_assembly)
                    : MacroLoader.Manager.GetEntryPoints(Guid);
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            }
        }

        #endregion

        #endregion

        #region Event

        /// <summary>
        /// References are searched first for a .dll whose file name matches the requested assembly,
        /// e.g. "Foo, Version=…" looks for "Foo.dll", and that file is loaded by its assembly name.
        /// Otherwise the nupkg cache gives the package path, which must still be among the .nupkg
        /// AdditionalFiles before its dll is extracted and loaded from bytes. Any failure returns
        /// null so the runtime goes on with its normal resolution.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                var assemblyName = new AssemblyName(args.Name).Name + ".dll";
                var comparison = StringComparison.OrdinalIgnoreCase;

                var dllPath = References
                    .Where(reference => string.Equals(System.IO.Path.GetExtension(reference), ".dll", comparison))
                    .FirstOrDefault(dll => string.Equals(System.IO.Path.GetFileName(dll), assemblyName, comparison));

                if (dllPath != null)
                    return AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(dllPath));

                if (!NupkgResolver.TryGetCachedNupkg(assemblyName, out var nupkgPath))
                    return null;

                var nupkgFile = AdditionalFiles.FirstOrDefault(f => f.LocalPath.Equals(nupkgPath, comparison)
                    && f.Class.Extension.Equals("nupkg", comparison));

                if (nupkgFile == null)
                    return null;

                var (stream, _, _) = NupkgResolver.ExtractAssemblyFromNupkg(nupkgFile.LocalPath);

                if (stream != null)
                {
                    using (stream)
                    {
                        var assemblyBytes = stream.ToArray();
                        return AppDomain.CurrentDomain.Load(assemblyBytes);
                    }
                }
            }
            catch (Exception) { }

            return null;
        }

        #endregion

        #region Static Constructors

        /// <summary>
        /// Copies the platform's invalid file-name characters into a set once, for fast lookups in
        /// the Name setter.
        /// </summary>
        static DynamicMacro()
        {
            var invalidNameChars = new HashSet<char>();
            foreach (var invalidChar in System.IO.Path.GetInvalidFileNameChars())
                invalidNameChars.Add(invalidChar);
            _invalidNameChars = invalidNameChars;
        }

        #endregion

        #region Nested class MacroNupkgResolver

        /// <summary>
        /// Reads .nupkg archives to pick the dll that best fits the running framework, and
        /// remembers which package each extracted dll file name came from.
        /// </summary>
        private class MacroNupkgResolver
        {
            /// <summary>
            /// PublicationOnly may compute the framework on several threads at once, but every
            /// computation gives the same value and only one is kept.
            /// </summary>
            private static readonly Lazy<NuGetFramework> _currentFramework = new Lazy<NuGetFramework>(
                GetCurrentFramework, LazyThreadSafetyMode.PublicationOnly);
            /// <summary>
            /// A package whose nearest target is .NET Standard at or below this version is flagged,
            /// e.g. netstandard2.0 gives true and netstandard2.1 gives false.
            /// </summary>
            private static readonly Version _netStandardThresholdVersion = new Version(2, 0, 0, 0);

            /// <summary>
            /// Keys are dll file names compared without case, and values are package paths; the
            /// dictionary is only created when the first entry is added.
            /// </summary>
            private readonly Lazy<ConcurrentDictionary<string, string>> _loadedNupkgs =
                new Lazy<ConcurrentDictionary<string, string>>(() => new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                    LazyThreadSafetyMode.ExecutionAndPublication);

            /// <summary>
            /// Returns default, with a null stream, when the file is missing, no lib group fits the
            /// current framework, or the nearest group has no dll. Otherwise the first dll of the
            /// nearest group is copied into a memory stream at position zero, which the caller must
            /// dispose, together with the dll file name and the .NET Standard flag.
            /// </summary>
            public (MemoryStream stream, string packagePath, bool isDotNetStandard) ExtractAssemblyFromNupkg(string path)
            {
                if (!File.Exists(path))
                    return default;

                using (var packageReader = new PackageArchiveReader(path))
                {
                    var targetFrameworkGroups = packageReader.GetLibItems();
                    var reducer = new FrameworkReducer();

                    var nearestFramework = reducer.GetNearest(CurrentFramework,
                        targetFrameworkGroups.Select(x => x.TargetFramework));

                    if (nearestFramework == null)
                        return default;

                    var dllFileInItems = targetFrameworkGroups
                        .FirstOrDefault(x => x.TargetFramework == nearestFramework)
                        ?.Items.FirstOrDefault(file => System.IO.Path.GetExtension(file).Equals(".dll", StringComparison.OrdinalIgnoreCase));

                    if (dllFileInItems == null)
                        return default;

                    using (Stream sourceStream = packageReader.GetStream(dllFileInItems))
                    {
                        // A seekable source lets the buffer be sized up front, so the copy fills
                        // exactly that length.
                        var memoeryStream = sourceStream.CanSeek
                            ? new MemoryStream(new byte[sourceStream.Length])
                            : new MemoryStream();

                        sourceStream.CopyTo(memoeryStream);
                        memoeryStream.Position = 0;

                        var isDotNetStandard = nearestFramework.Framework == ".NETStandard"
                            && nearestFramework.Version <= _netStandardThresholdVersion;

                        return (memoeryStream, System.IO.Path.GetFileName(dllFileInItems), isDotNetStandard);
                    }
                }
            }

            private static NuGetFramework CurrentFramework =>
                _currentFramework.Value;

            private ConcurrentDictionary<string, string> NupkgCache => _loadedNupkgs.Value;
            private bool IsCacheInitialized => _loadedNupkgs.IsValueCreated;

            /// <summary>
            /// Reports a miss without creating the dictionary when nothing has been cached yet.
            /// </summary>
            public bool TryGetCachedNupkg(string assemblyName, out string packagePath)
            {
                if (!IsCacheInitialized)
                {
                    packagePath = null;
                    return false;
                }

                return NupkgCache.TryGetValue(assemblyName, out packagePath);
            }

            /// <summary>
            /// Overwrites any earlier entry, so the most recently referenced package wins for a dll
            /// file name.
            /// </summary>
            public void AddOrUpdateNupkgToCache(string assemblyName, string packagePath)
            {
                NupkgCache[assemblyName] = packagePath;
            }

            public void ClearCachedNupkgs()
            {
                if (IsCacheInitialized)
                    NupkgCache.Clear();
            }

            /// <summary>
            /// Uses the target framework declared by the entry assembly, or by this assembly when
            /// there is none; without that attribute any framework is accepted.
            /// </summary>
            private static NuGetFramework GetCurrentFramework()
            {
                var frameworkName = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly())?
                    .GetCustomAttribute<TargetFrameworkAttribute>()
                    ?.FrameworkName;

                if (!string.IsNullOrEmpty(frameworkName))
                    return NuGetFramework.Parse(frameworkName);

                return NuGetFramework.AnyFramework;
            }
        }

        #endregion

        /// <summary>
        /// Pairs a parsed tree with the Source name it came from, so diagnostics, which only know
        /// their tree, can be reported against the right file.
        /// </summary>
        private class SourceSyntaxTree
        {
            public SourceSyntaxTree(SyntaxTree tree, string source)
            {
                Tree = tree;
                Source = source;
            }

            public SyntaxTree Tree { get; }
            public string Source { get; }
        }
    }
}
