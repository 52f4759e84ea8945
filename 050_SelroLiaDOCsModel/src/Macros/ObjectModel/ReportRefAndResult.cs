/*
 * Wraps reports and report generation results for macro code, offering each through an
 * English-named and a Russian-named class. Each class only forwards its arguments to a shared
 * accessor base, so both classes in a pair behave alike. The TypeInfo attributes tag each class
 * with a language, and the Russian ones carry a Key equal to the English class name. Instances are
 * built through the internal static CreateInstance methods.
 */
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	#region CLASS ReportRef : ReportAccessor

	/// <summary>
	/// Отчёт
	/// </summary>
	[TypeInfo(Language.EN, "Report Ref")]
	public class ReportRef : ReportAccessor
	{
		internal ReportRef(Report report, MacroContext macroContext) : base(report, macroContext)
			{ }

		/// <summary>
		/// Returns null instead of an instance when either the report or the macro context is null,
		/// so callers must check the result.
		/// </summary>
		internal static ReportRef CreateInstance(Report report, MacroContext macroContext)
		{
			if (report == null || macroContext == null)
				return null;

			return new ReportRef(report, macroContext);
		}
	}

	#endregion CLASS ReportRef : ReportAccessor

	#region CLASS Отчёт : ReportAccessor

	/// <summary>
	/// Отчёт
	/// </summary>
	[TypeInfo(Language.RU, Key = "ReportRef")]
	public class Отчёт : ReportAccessor
	{
		internal Отчёт(Report report, MacroContext macroContext) : base(report, macroContext)
			{ }

		/// <summary>
		/// Applies the same null rule as ReportRef.CreateInstance.
		/// </summary>
		internal static Отчёт CreateInstance(Report report, MacroContext macroContext)
		{
			if (report == null || macroContext == null)
				return null;

			return new Отчёт(report, macroContext);
		}
	}

	#endregion CLASS Отчёт : ReportAccessor

	#region CLASS ReportResult : ReportResultAccessor

	/// <summary>
	/// Результат отчёта
	/// </summary>
	[TypeInfo(Language.EN, "Report Result")]
	public class ReportResult : ReportResultAccessor
	{
		internal ReportResult(ReportGenerationResult reportGenerationResult, MacroContext context) : base(reportGenerationResult, context)
		{ }

		/// <summary>
		/// Unlike the report factories, this checks nothing and always constructs an instance,
		/// passing any null argument on to the base constructor.
		/// </summary>
		internal static ReportResult CreateInstance(ReportGenerationResult reportGenerationResult, MacroContext context)
		{
			return new ReportResult(reportGenerationResult, context);
		}
	}
	#endregion CLASS ReportResult : ReportResultAccessor

	#region CLASS РезультатОтчёта : ReportResultAccessor

	/// <summary>
	/// Результат отчёта
	/// </summary>
	[TypeInfo(Language.RU, "Результат отчёта", Key = "ReportResult")]
	public class РезультатОтчёта : ReportResultAccessor
	{
		internal РезультатОтчёта(ReportGenerationResult reportGenerationResult, MacroContext context) : base(reportGenerationResult, context)
		{ }

		/// <summary>
		/// Mirrors ReportResult.CreateInstance and has no null check.
		/// </summary>
		internal static РезультатОтчёта CreateInstance(ReportGenerationResult reportGenerationResult, MacroContext context)
		{
			return new РезультатОтчёта(reportGenerationResult, context);
		}
	}
	#endregion CLASS РезультатОтчёта : ReportResultAccessor
}
