/*
 * Exposes one report to macro code under paired English and Russian member names, and both sets
 * route into the same private helpers. The constructor copies the file name, folder and open mode
 * into settable properties, which macro code may change before calling a Generate or Сформировать
 * overload. Each overload turns its input into a ReportGenerationContext through
 * GetReportGenerationContext, which stamps the current file name, folder and dialog type onto it.
 * The overload then passes that context, with the mode from GetOpenReportType, to the macro
 * context and wraps a non-null outcome in a result accessor. A null input, context or generation
 * outcome makes the call return null.
 */
using System;
using System.IO;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Reporting;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	using Path = System.IO.Path;
    public abstract class ReportAccessor : MarshalByRefObject, IProxyValue
	{
		/// <summary>
		/// Both arguments are required, and registration with the context happens before any
		/// property is derived from the report. The file name falls back to Report.Name when
		/// ReportFileName is null, empty or whitespace, so a name of "   " gives the report's name.
		/// The folder always starts as the system temp directory.
		/// </summary>
		internal ReportAccessor(Report report, MacroContext macroContext)
		{
			Report = report ?? throw new ArgumentNullException(nameof(report));
			Context = macroContext ?? throw new ArgumentNullException(nameof(macroContext));

			Context.Register(this);

			ReportFileName = !string.IsNullOrWhiteSpace(Report.ReportFileName) ? Report.ReportFileName : Report.Name;
			ReportFolderPath = Path.GetTempPath();

            // When the report is not set to open its file, both open flags keep their default of
            // false and OpenType is ignored; otherwise OpenFileInTab is true only for
            // OpenReportType.Tab.
            if (!Report.OpenFile)
                return;

            OpenFile = true;
            OpenFileInTab = Report.OpenType == OpenReportType.Tab;
        }

        internal MacroContext Context { get; }

		internal Report Report { get; }

		/// <summary>
		/// Отмена InitializeLifetimeService. Устанавливает бесконечный срок жизни объекта.
		/// </summary>
		/// <returns>Null</returns>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		#region Свойства OpenFile, OpenFileInTab, ReportFolderPath, ReportFileName, UserDialog

		[Types.Info(Types.Language.EN, "Open file in associated program")]
		public bool OpenFile { get; set; }

		[Types.Info(Types.Language.EN, "Open file in view")]
		public bool OpenFileInTab { get; set; }

		[Types.Info(Types.Language.EN, "Report folder path")]
		public string ReportFolderPath { get; set; }

		[Types.Info(Types.Language.EN, "Report file name")]
		public string ReportFileName { get; set; }

		/// <summary>
		/// Builds a new wrapper from Report.UserDialog on every read, or gives null when the report
		/// has no dialog.
		/// </summary>
		[Types.Info(Types.Language.EN, "User dialog")]
		public UserDialogObj UserDialog => CreateUserDialog<UserDialogObj>(UserDialogObj.CreateInstance);

		#endregion

		#region Методы Generate

		/// <summary>
		/// Метод, формирующий отчет
		/// </summary>
		/// <param name="refObj">Пассивный объект</param>
		[Types.Info(Types.Language.EN)]
		public ReportResult Generate(RefObj refObj)
		{
            // A null object ends the call before any context is built; otherwise the single object
            // becomes a one-element array for the shared context builder.
            if (refObj == null)
				return null;

			var context = GetReportGenerationContext(new ReferenceObject[] { (ReferenceObject)refObj });

            if (context == null)
				return null;

			// The open mode is read at call time, so changes made to OpenFile or OpenFileInTab
			// after construction take effect here.
			var generationContext = Context.GenerateReport(Report, context, GetOpenReportType());

            return generationContext != null
				? ReportResult.CreateInstance(new ReportGenerationResult(generationContext), Context)
				: null;
		}

		/// <summary>
		/// Метод, формирующий отчет
		/// </summary>
		/// <param name="refObjlist">Пассивные объекты</param>
		[Types.Info(Types.Language.EN)]
		public ReportResult Generate(RefObjList refObjlist)
		{
			// An empty list is treated like null, because passing it on would make
			// GetReportGenerationContext fall back to the report's whole reference instead of the
			// listed objects.
			if (refObjlist == null || refObjlist.Count == 0)
				return null;

			var referenceObjects = refObjlist.Select(r => (ReferenceObject)r).ToArray();
			var context = GetReportGenerationContext(referenceObjects);

            if (context == null)
				return null;

			var generationContext = Context.GenerateReport(Report, context, GetOpenReportType());

            return generationContext != null
				? ReportResult.CreateInstance(new ReportGenerationResult(generationContext), Context)
				: null;
		}

		/// <summary>
		/// Метод, формирующий отчет
		/// Метод формирования отчтеа заготовлен для отчетов,
		/// запускаемых без явного входного объекта
		/// </summary>
		[Types.Info(Types.Language.EN)]
		public ReportResult Generate()
		{
			// Passing null makes the context builder use the reference named in the report's own
			// settings, and null comes back when that reference is not in the catalog.
			var context = GetReportGenerationContext(null);

            if (context == null)
               return null;

            var generationContext = Context.GenerateReport(Report, context, GetOpenReportType());

            return generationContext != null
				? ReportResult.CreateInstance(new ReportGenerationResult(generationContext), Context)
				: null;
		}

		#endregion

		#region Русские версии закрытых членов класса

		#region Свойства

		/// <summary>
		/// Each Russian property reads and writes its English counterpart, so setting either name
		/// changes the same stored value.
		/// </summary>
		[Types.Info(Types.Language.RU, "Открыть файл во внешней программе", Key = nameof(OpenFile))]
		public bool ОткрытьФайл
		{
			get => OpenFile;
			set => OpenFile = value;
		}

		[Types.Info(Types.Language.RU, "Открыть файл во вкладке", Key = nameof(OpenFileInTab))]
		public bool ОткрытьФайлВоВкладке
		{
			get => OpenFileInTab;
			set => OpenFileInTab = value;
		}

		[Types.Info(Types.Language.RU, "Путь к папке", Key = nameof(ReportFolderPath))]
		public string ПутьКПапке
		{
			get => ReportFolderPath;
			set => ReportFolderPath = value;
		}

		[Types.Info(Types.Language.RU, "Имя файла отчёта", Key = nameof(ReportFileName))]
		public string ИмяФайлаОтчёта
		{
			get => ReportFileName;
			set => ReportFileName = value;
		}

		/// <summary>
		/// Works like UserDialog, but the report's dialog is wrapped by
		/// ПользовательскийДиалог.CreateInstance, which gives the Russian-named wrapper type.
		/// </summary>
		[Types.Info(Types.Language.RU, "Пользовательский диалог", Key = nameof(UserDialog))]
		public ПользовательскийДиалог ПользовательскийДиалог => CreateUserDialog<ПользовательскийДиалог>(ObjectModel.ПользовательскийДиалог.CreateInstance);

		#endregion
		
		#region Методы
		
        /// <summary>
		/// Метод, формирующий отчет
		/// </summary>
		/// <param name="объект">Пассивный объект</param>
		[Types.Info(Types.Language.RU, Key = nameof(Generate))]
		public РезультатОтчёта Сформировать(Объект объект)
		{
            // Mirrors Generate(RefObj) step for step but wraps the outcome in РезультатОтчёта.
            if (объект == null)
				return null;

			var context = GetReportGenerationContext(new ReferenceObject[] { (ReferenceObject)объект });

            if (context == null)
				return null;

			var generationContext = Context.GenerateReport(Report, context, GetOpenReportType());

            return generationContext != null
				? РезультатОтчёта.CreateInstance(new ReportGenerationResult(generationContext), Context)
				: null;
		}

		/// <summary>
		/// Метод, формирующий отчет
		/// </summary>
		/// <param name="объекты">Пассивные объекты</param>
		[Types.Info(Types.Language.RU, Key = nameof(Generate))]
		public РезультатОтчёта Сформировать(Объекты объекты)
		{
			// Follows the same empty-list rule as Generate(RefObjList), for the same reason.
			if (объекты == null || объекты.Count == 0)
				return null;

			var referenceObjects = объекты.Select(r => (ReferenceObject)r).ToArray();
			var context = GetReportGenerationContext(referenceObjects);

            if (context == null)
				return null;

			var generationContext = Context.GenerateReport(Report, context, GetOpenReportType());

            return generationContext != null
				? РезультатОтчёта.CreateInstance(new ReportGenerationResult(generationContext), Context)
				: null;
		}

		/// <summary>
		/// Метод, формирующий отчет
		/// Метод формирования отчтеа заготовлен для отчетов,
		/// запускаемых без явного входного объекта
		/// </summary>
		[Types.Info(Types.Language.RU, Key = nameof(Generate))]
		public РезультатОтчёта Сформировать()
		{
			var context = GetReportGenerationContext(null);

            if (context == null)
               return null;

            var generationContext = Context.GenerateReport(Report, context, GetOpenReportType());

            return generationContext != null
				? РезультатОтчёта.CreateInstance(new ReportGenerationResult(generationContext), Context)
				: null;
		}

		#endregion

		#endregion

		/// <summary>
		/// Предоставление реального значения
		/// </summary>
		public object GetRealValue()
		{
			// Hands back the wrapped Report itself for callers that need the model object rather
			// than this accessor.
			return Report;
		}

		#region Внутренние методы

		/// <summary>
		/// Создание пользовательского диалога
		/// </summary>
		/// <param name="userDialogCreator">Метод создания пользовательского диалога</param>
		private T CreateUserDialog<T>(UserDialogObjectAccessor.CreateDialogObjectInstanceDelegate<T> userDialogCreator)
			where T : UserDialogObjectAccessor
		{
			// The creator delegate decides the wrapper type; a report with no dialog yields null
			// without calling it.
			var userDialog = Report.UserDialog;
			return userDialog != null ? userDialogCreator(userDialog, Context) : null;
		}

		/// <summary>
		/// Получение типа открытия отчета
		/// </summary>
		private OpenReportType GetOpenReportType()
		{
			// OpenFileInTab takes precedence over OpenFile. OpenFile true with tab false gives
			// Default, any case with tab true gives Tab, and both false gives None.
			if (OpenFile && !OpenFileInTab)
				return OpenReportType.Default;
			if (OpenFileInTab)
				return OpenReportType.Tab;

			return OpenReportType.None;
		}

		/// <summary>
		/// Получение контекста формирования отчета
		/// </summary>
		/// <param name="referenceObjects">Пассивные объекты</param>
		private ReportGenerationContext GetReportGenerationContext(ReferenceObject[] referenceObjects)
		{
			ReportGenerationContext context;

            // Null and empty input both take this branch, which looks the reference up by the
            // string form of the report's Reference field and stops with null if the catalog lacks
            // it. Otherwise each object is wrapped in a ReferenceObjectWithLink, keeping input
            // order.
            if (referenceObjects == null || referenceObjects.Length == 0)
            {
                var referenceInfo = Context.Connection.ReferenceCatalog
                    .Find(Report[OutputDocument.Fields.Reference].Value.ToString());
				if (referenceInfo == null)
					return null;

				// The context then covers a reference created from that catalog entry rather than
				// specific objects.
				context = ReportGenerationContexelreRio.CreateContext(referenceInfo.CreateReference());
			}
			else
				context = ReportGenerationContexelreRio
					.CreateContext(referenceObjects.Select(referenceObject => new ReferenceObjectWithLink(referenceObject))
						.ToArray());

            // These values are applied after either branch, so the values the accessor holds at
            // call time, not those stored in the report, reach the generator.
            context.ReportFileName = ReportFileName;
            context.ReportFolderPath = ReportFolderPath;
            // The dialog type GUID is read from the report's own field on each call, independently
            // of the UserDialog property.
            context.UserDialogTypeGuid = Report[Report.Fields.UserDialogType].GetGuid();

            return context;
        }

        #endregion
    }
}
