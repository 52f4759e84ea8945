/*
 * Workflow step that produces the current signature as its result, obtained from the report macro
 * provider attached to the activity context.
 */
using System.Activities;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro.Flowchart.Extensions;
using SelroLia.DOCs.Model.References.Reporting.ReportMacro.ObjectModel.Types.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class CurrentSignatureActivity : CodeActivity<object>
{
   //===================================================================================

   public static readonly string Name = Strings.CurrentSignatureText;

   //===================================================================================

   public CurrentSignatureActivity() : base()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override object Execute(CodeActivityContext context)
   {
      // The provider is fetched from the context on each execution rather than stored, so the
      // value comes from whatever provider the running macro supplies.
      return context.GetReportMacroProvider().GetCurrentSignature();
   }

   //===================================================================================
}
