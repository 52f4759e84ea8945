using System;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model;
using SelroLia.Reporting.CAD.MacroGenerator.ObjectModel;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Reporting.CAD.MacroGenerator.Macros
{
    /// <summary>
    /// Script-facing provider that exposes the same features under English and Russian member
    /// names. Both language variants share one cache for selected objects and one for the template
    /// accessor, so switching language rebuilds the shared cache.
    /// </summary>
    public class ReportBaseMacroProvider : MacroProvider
    {
        private ReportTemplateAccessor _reportTemplateAccessor;
        private VariablesAccessor _variablesAccessor;
        /// <summary>
        /// Holds either RefObj or Объект wrappers, whichever accessor ran last. The other-language
        /// getter detects the mismatch and rebuilds the array.
        /// </summary>
        private ObjectAccessor[] _selectedObjects;

        #region Constructors

        public ReportBaseMacroProvider(ReportGenerationBaseMacroContext context)
            : base(context)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null if the base context is not a ReportGenerationBaseMacroContext, in which case every
        /// member that reads Context throws.
        /// </summary>
        public ReportGenerationBaseMacroContext Context { get { return base.Context as ReportGenerationBaseMacroContext; } }

        #endregion

        #region Methods

        private void SetSketchPath(string variable, string path)
        {
            // The sketch path is passed as an ordinary template variable value, so a later
            // assignment to the same variable overwrites it.
            Variable[variable] = path;
        }

        private void SetSketchPath(string variable, ObjectAccessor @object)
        {
            // A null object is silently ignored: no variable is set and no error is recorded.
            if (@object == null)
            {
                return;
            }

            // Only file objects carry a local path. Any other reference object is reported through
            // ExceptionHandler instead of throwing, so the script keeps running.
            if ((ReferenceObject)@object is FileObject file)
            {
                // Fetches the head revision first so that LocalPath points to a file present on
                // disk, not just a path string.
                file.GetHeadRevision();
                SetSketchPath(variable, file.LocalPath);
                return;
            }

            ExceptionHandler.Instance.AddException(new MacroException(
                string.Format(Strings.Messages.MultipageDraftInsertError, variable)));
        }

        private void SetEmbeddedSketchPath(string path)
        {
            // Null or empty paths are skipped without an error, unlike the object overload.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // Keeps the list free of duplicates, so inserting the same sketch twice embeds it
            // once.
            if (!Context.EmbeddedSketches.Contains(path))
            {
                Context.EmbeddedSketches.Add(path);
            }
        }

        private void SetEmbeddedSketchPath(ObjectAccessor @object)
        {
            if (@object == null)
            {
                return;
            }

            if ((ReferenceObject)@object is FileObject file)
            {
                file.GetHeadRevision();
                SetEmbeddedSketchPath(file.LocalPath);
                return;
            }

            ExceptionHandler.Instance.AddException(new MacroException(
                string.Format(Strings.Messages.MultipageDraftInsertError, @object)));
        }

        #endregion

        #region En Interface  

        /// <summary>
        ///  Пользовательский диалог отчета
        /// </summary>
        public UserDialogObjectAccessor UserReportDialog => UserDialogObjectAccessor.CreateInstance(Context.UserDialog, Context);

        /// <summary>
        /// The link objects.
        /// </summary> 
        public RefObj[] SelectedObjects
        {
            // Rebuilds when the cache is empty or holds Объект wrappers left by ВыбранныеОбъекты.
            // An empty selection is therefore requeried on every call.
            get
            {
                if (_selectedObjects == null || _selectedObjects.Length == 0 || _selectedObjects.Any(o => !(o is RefObj)))
                {
                    _selectedObjects = Context.GetSelectedObjects(RefObj.CreateInstance).ToArray();
                }

                // Returns a fresh array each call, so scripts cannot change the cached one.
                return _selectedObjects.OfType<RefObj>().ToArray();
            }
        }

        /// <summary>
        /// The variables accessor.
        /// </summary>
        public VariablesAccessor Variable
        {
            get
            {
                if (_variablesAccessor == null)
                {
                    _variablesAccessor = Context.CreateVariableAccessor();
                }

                return _variablesAccessor;
            }
        }

        /// <summary>
        /// The report text accessor.
        /// </summary>
        public ReportTemplateAccessorEN Text
        {
            get
            {
                // Replaces a cached ReportTemplateAccessorRU. Each accessor is initialized from
                // the same text list, so switching between Text and Текст works on the same texts
                // through a new accessor.
                if (_reportTemplateAccessor == null || !(_reportTemplateAccessor is ReportTemplateAccessorEN))
                {
                    _reportTemplateAccessor = Context.CreateReportTemplateAccessor<ReportTemplateAccessorEN>();
                }

                return _reportTemplateAccessor as ReportTemplateAccessorEN;
            }
        }

        /// <summary>
        /// The document accessor.
        /// </summary>
        public DocumentAccessor Document => Context.Document;

        /// <summary>
        /// Вставляет эскиз из страницы обычного эскиза, страницы диалога и рабочей плоскости.
        /// </summary>
        /// <param name="variable">Имя переменной, куда будет вставлен эскиз.</param>
        /// <param name="object">Вставляемый объект.</param>
        public void InsertSketch(string variable, RefObj @object) =>
            SetSketchPath(variable, @object);

        /// <summary>
        /// Вставляет эскиз из страницы обычного эскиза, страницы диалога и рабочей плоскости.
        /// </summary>
        /// <param name="variable">Имя переменной, куда будет вставлен эскиз.</param>
        /// <param name="path">Путь к файлу с эскизом.</param>
        public void InsertSketch(string variable, string path) =>
            SetSketchPath(variable, path);

        /// <summary>
        /// Вставляет эскиз из страницы обычного эскиза, страницы диалога и рабочей плоскости.
        /// </summary>
        /// <param name="object">Вставляемый объект.</param>
        public void InsertEmbeddedSketch(RefObj @object) =>
            SetEmbeddedSketchPath(@object);

        /// <summary>
        /// Вставляет эскиз из страницы обычного эскиза, страницы диалога и рабочей плоскости.
        /// </summary>
        /// <param name="path">Путь к файлу с эскизом.</param>
        public void InsertEmbeddedSketch(string path) =>
            SetEmbeddedSketchPath(path);

        /// <summary>
        /// The DataBase accessor.
        /// </summary>
        public DataBase DataBase
        {
            get
            {
                // The shared Context.Database slot is replaced if it holds the Russian БазаДанных,
                // so data stored through one language's accessor is lost when the other is used.
                if (Context.Database == null || !(Context.Database is DataBase))
                {
                    Context.Database = new DataBase();
                }

                return Context.Database as DataBase;
            }
        }

        #endregion

        #region Ru Interface  

        /// <summary>
        /// Пользовательский диалог отчета
        /// </summary>
        public ПользовательскийДиалог ПользовательскийДиалогОтчета => ПользовательскийДиалог.CreateInstance(Context.UserDialog, Context);

        /// <summary>
        /// Связанные объекты.
        /// </summary>
        public Объект[] ВыбранныеОбъекты
        {
            get
            {
                // Mirror of SelectedObjects: a cache holding RefObj wrappers is discarded and
                // rebuilt with Объект wrappers.
                if (_selectedObjects == null || _selectedObjects.Length == 0 || _selectedObjects.Any(o => !(o is Объект)))
                {
                    _selectedObjects = Context.GetSelectedObjects(Объект.CreateInstance).ToArray();
                }

                return _selectedObjects.OfType<Объект>().ToArray();
            }
        }

        /// <summary>
        /// Доступ к переменным.
        /// </summary>
        public VariablesAccessor Переменная => Variable;

        /// <summary>
        /// Доступ к тексту шаблона отчета.
        /// </summary>
        public ReportTemplateAccessorRU Текст
        {
            get
            {
                if (_reportTemplateAccessor == null || !(_reportTemplateAccessor is ReportTemplateAccessorRU))
                {
                    _reportTemplateAccessor = Context.CreateReportTemplateAccessor<ReportTemplateAccessorRU>();
                }

                return _reportTemplateAccessor as ReportTemplateAccessorRU;
            }
        }

        /// <summary>
        /// Доступ к текущему документу.
        /// </summary>
        public Документ Документ => Context.Документ;

        /// <summary>
        /// Вставляет эскиз из страницы обычного эскиза, страницы диалога и рабочей плоскости.
        /// </summary>
        /// <param name="переменная">Имя переменной, куда будет вставлен эскиз.</param>
        /// <param name="файл">Вставляемый объект.</param>
        public void ВставитьЭскиз(string переменная, Объект файл) =>
            SetSketchPath(переменная, файл);

        /// <summary>
        /// Вставляет эскиз из страницы обычного эскиза, страницы диалога и рабочей плоскости.
        /// </summary>
        /// <param name="переменная">Имя переменной, куда будет вставлен эскиз.</param>
        /// <param name="путь">Путь к файлу с эскизом.</param>
        public void ВставитьЭскиз(string переменная, string путь) =>
            SetSketchPath(переменная, путь);

        /// <summary>
        /// Вставляет эскиз из страницы обычного эскиза, страницы диалога и рабочей плоскости.
        /// </summary>
        /// <param name="файл">Вставляемый объект.</param>
        public void ВставитьВложенныйЭскиз(Объект файл) =>
            SetEmbeddedSketchPath(файл);

        /// <summary>
        /// Вставляет эскиз из страницы обычного эскиза, страницы диалога и рабочей плоскости.
        /// </summary>
        /// <param name="путь">Путь к файлу с эскизом.</param>
        public void ВставитьВложенныйЭскиз(string путь) =>
            SetEmbeddedSketchPath(путь);

        /// <summary>
        /// Доступ к базе данных (секция DataBase отчета).
        /// </summary>            
        public БазаДанных БазаДанных
        {
            get
            {
                // Mirror of DataBase: a cached DataBase instance is replaced by a new БазаДанных.
                if (Context.Database == null || !(Context.Database is БазаДанных))
                {
                    Context.Database = new БазаДанных();
                }

                return Context.Database as БазаДанных;
            }
        }
        #endregion

        /// <summary>
        /// Static helpers for reading page information from a drawing file. Errors are recorded
        /// through ExceptionHandler, and an empty result is returned instead of throwing.
        /// </summary>
        protected static class Эскиз
        {
            public static СтраницаДокумента[] ПолучитьСтраницы(Объект файл)
            {
                // Like SetSketchPath, this calls GetHeadRevision first so that the local file is
                // present on disk before the DraftNotFound check below.
                if ((ReferenceObject)файл is FileObject file)
                {
                    file.GetHeadRevision();
                    return ПолучитьСтраницы(file.LocalPath);
                }

                ExceptionHandler.Instance.AddException(new MacroException(Strings.Messages.DraftPagesGettingError));

                return Array.Empty<СтраницаДокумента>();
            }

            public static СтраницаДокумента[] ПолучитьСтраницы(string путь)
            {
                // Checks existence before opening so a missing file gives a DraftNotFound message
                // rather than an exception from OpenDocument.
                if (string.IsNullOrEmpty(путь) || !File.Exists(путь))
                {
                    ExceptionHandler.Instance.AddException(new MacroException(string.Format(Strings.Messages.DraftNotFound, путь)));
                    return Array.Empty<СтраницаДокумента>();
                }

                Document document = null;
                try
                {
                    // The document is opened only to read page data and is always closed in
                    // finally, whether that read succeeds or fails.
                    document = Application.OpenDocument(путь);
                    if (document != null)
                    {
                        return document.GetPages().Select(page => new СтраницаДокумента(page.Name, page.PageType)).ToArray();
                    }

                    ExceptionHandler.Instance.AddException(new MacroException(string.Format(Strings.Messages.DraftNotFound, путь)));
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Instance.AddException(new MacroException(ex.Message));
                }
                finally
                {
                    // The document may still be null if OpenDocument threw or returned null.
                    document?.Close();
                }

                return Array.Empty<СтраницаДокумента>();
            }

             public static int ПолучитьКоличествоСтраниц(Объект файл, ТипСтраницы[] типыСтраниц = null)
            {
                if ((ReferenceObject)файл is FileObject file)
                {
                    file.GetHeadRevision();
                    return ПолучитьКоличествоСтраниц(file.LocalPath, типыСтраниц);
                }

                ExceptionHandler.Instance.AddException(new MacroException(Strings.Messages.DraftPageCountGettingError));

                return 0;
            }

            public static int ПолучитьКоличествоСтраниц(string путь, ТипСтраницы[] типыСтраниц = null)
            {
                if (string.IsNullOrEmpty(путь) || !File.Exists(путь))
                {
                    ExceptionHandler.Instance.AddException(new MacroException(string.Format(Strings.Messages.DraftNotFound, путь)));
                    return 0;
                }

                Document document = null;
                try
                {
                    document = Application.OpenDocument(путь);
                    if (document != null)
                    {
                        var pages = document.GetPages();
                        // A null or empty type array means all pages are counted.
                        if (типыСтраниц.IsNullOrEmpty())
                        {
                            return pages.Count;
                        }
                        else
                        {
                            // Compares by the numeric value, so ТипСтраницы must keep the same
                            // order as the CAD page type enum. Duplicates are removed, for example
                            // {Обычная, Обычная, Проекция} becomes {0, 7}.
                            var numericValues = типыСтраниц.Select(тс => (int)тс).Distinct().ToArray();
                            return pages.Where(page => numericValues.Contains((int)page.PageType)).Count();
                        }
                    }

                    ExceptionHandler.Instance.AddException(new MacroException(string.Format(Strings.Messages.DraftNotFound, путь)));
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Instance.AddException(new MacroException(ex.Message));
                }
                finally
                {
                    document?.Close();
                }

                // Zero is both a real count for an empty match and the error result; the two can
                // only be told apart by the recorded exceptions.
                return 0;
            }
         }
    }
}
