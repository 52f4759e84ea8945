/*
 * Workflow step whose only result is null, so a flowchart can supply an explicit null wherever an
 * expression of type object is expected.
 */
using System.Activities;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class NullActivity : CodeActivity<object>
{
   //===================================================================================

   public static readonly string Name = Strings.NullValueActivityText;

   //===================================================================================

   public NullActivity() : base()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override object Execute(CodeActivityContext context)
   {
      // Nothing is read from the context; the result is null on every execution.
      return null;
   }

   //===================================================================================
}
