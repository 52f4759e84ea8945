/*
 * Wraps the outcome of one report generation for macro code. The constructor copies the file path,
 * error text and file object into read-only properties that carry English and Russian names.
 * GetRealValue and the explicit conversion both give back the original ReportGenerationResult.
 */
using System;

using SelroLia.DOCs.Model.References.Reporting;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    public abstract class ReportResultAccessor : MarshalByRefObject, IProxyValue
	{
		internal ReportResultAccessor(ReportGenerationResult reportGenerationResult, MacroContext macroContext)
		{
            if (reportGenerationResult == null)
				throw new ArgumentNullException(nameof(reportGenerationResult));

            Context = macroContext ?? throw new ArgumentNullException(nameof(macroContext));

			Context.Register(this);

			ReportGenerationResult = reportGenerationResult;
			ReportFilePath = reportGenerationResult.ReportFilePath;
			ReferenceObject = reportGenerationResult.ReportFileObject;
			// HasErrors is derived from the error text. Null, empty or whitespace gives false,
			// while any other text, such as "x", gives true and is kept verbatim in
			// ErrorsDescription.
			HasErrors = !string.IsNullOrWhiteSpace(reportGenerationResult.GenerationErrors);
			ErrorsDescription = reportGenerationResult.GenerationErrors;
		}

		internal MacroContext Context { get; }

		internal References.ReferenceObject ReferenceObject { get; }

		internal ReportGenerationResult ReportGenerationResult { get; }
		
		public object GetRealValue()
		{
			return ReportGenerationResult;
		}

		/// <summary>
		/// Явный тип для преобразования к типу ReportGenerationResult 
		/// </summary>
		public static explicit operator ReportGenerationResult(ReportResultAccessor accessor)
		{
			// A null accessor converts to null rather than throwing.
			return accessor?.ReportGenerationResult;
		}
		
		protected internal delegate T CreateInstanceDelegate<T>(ReportGenerationResult reportGenerationResult, MacroContext context) where T : ReportResultAccessor;
		
		public override object InitializeLifetimeService()
		{
			return null;
		}
		
		#region Properties

		[Types.Info(Types.Language.EN, "Report file path")]
		public string ReportFilePath { get; }

		/// <summary>
		/// The wrapper is created on first read and cached in _reportFile; when there is no file
		/// object, every read returns null.
		/// </summary>
		[Types.Info(Types.Language.EN, "Report file")]
		public RefObj ReportFile => _reportFile ?? (_reportFile = ReferenceObject != null ? RefObj.CreateInstance(ReferenceObject, Context) : null);

		[Types.Info(Types.Language.EN, "Has errors")]
		public bool HasErrors { get; }

		[Types.Info(Types.Language.EN, "Errors description")]
		public string ErrorsDescription { get; }

		#endregion

		#region Russian versions of the class members

		#region Properties

		[Types.Info(Types.Language.RU, "Путь к файлу", Key = nameof(ReportFilePath))]
		public string ПутьКФайлу => ReportFilePath;

		/// <summary>
		/// This property has its own cache, so reading both ReportFile and ФайлОтчёта creates two
		/// separate wrappers over the same object.
		/// </summary>
		[Types.Info(Types.Language.RU, "Файл отчёта", Key = nameof(ReportFile))]
		public Объект ФайлОтчёта => _файлОтчёта ?? (_файлОтчёта = ReferenceObject != null ? Объект.CreateInstance(ReferenceObject, Context) : null);

		[Types.Info(Types.Language.RU, "Содержит ошибки", Key = nameof(HasErrors))]
		public bool СодержитОшибки => HasErrors;

		[Types.Info(Types.Language.RU, "Описание ошибок", Key = nameof(ErrorsDescription))]
		public string ОписаниеОшибок => ErrorsDescription;

		#endregion

		private RefObj _reportFile;
		private Объект _файлОтчёта;

        #endregion
    }
}
