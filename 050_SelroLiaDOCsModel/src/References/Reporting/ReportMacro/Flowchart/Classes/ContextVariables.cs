/*
 * Exposes the report macro's current signature as a context variable to flowchart activities and
 * to compiled macros. ContextVariables builds, on first read, an array holding the single
 * CurrentSignature entry. The GetValue overloads return the raw Signature stored in the report
 * macro context. The GetAccessorValue overloads wrap it in an accessor: through the report macro
 * provider for activity contexts, or through CreateSignature for macro contexts. Each path returns
 * null when the context is not a ReportMacroContext.
 */
using System.Activities;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro.Flowchart.Extensions;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro.ObjectModel.Types.Extensions;
using SelroLia.DOCs.Resources.Strings;


namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro.Flowchart.Classes
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	public static class ContextVariables
	{
		private static ContextVariableInfo[] _variables;

		public static readonly ContextVariableInfo CurrentSignature = new CurrentReportingSignatureContextVariableItemInfo();

		/// <summary>
		/// Built on first read and cached afterwards; every array built here holds the same
		/// CurrentSignature instance.
		/// </summary>
		public static ContextVariableInfo[] Variables => _variables ?? ( _variables = new[] { CurrentSignature } );
	}

	sealed class CurrentReportingSignatureContextVariableItemInfo : ContextVariableInfo
	{
		public CurrentReportingSignatureContextVariableItemInfo()
			: base( Texts.CurrentSignatureText, nameof(ReportMacroProvider.CurrentSignature), DefaultSupportedType.SignatureObject,
				Messages.CurrentSignatureActivityDescription, null )
		{
		}

		public override object GetValue( ActivityContext context )
		{
			// Null when the activity's macro context is missing or is not a ReportMacroContext.
			return context.GetReportMacroContext()?.Signature;
		}

		public override object GetAccessorValue( ActivityContext context )
		{
			// The provider is null without a report context; otherwise GetCurrentSignature picks
			// the English or Russian accessor by culture.
			var provider = context.GetReportMacroProvider();
			if(provider == null) return null;

			return provider.GetCurrentSignature();
		}

		public override object GetValue( MacroContext context )
		{
			return ( context as ReportMacroContext )?.Signature;
		}

		public override object GetAccessorValue( MacroContext context )
		{
			// Non-report contexts yield null instead of throwing.
			if(!(context is ReportMacroContext macroContext)) return null;

			return context.CreateSignature( macroContext.Signature );
		}

		/// <summary>
		/// Activity type the flowchart designer uses for this variable.
		/// </summary>
		public override System.Type ActivityType => typeof(CurrentSignatureActivity);
	}
}
