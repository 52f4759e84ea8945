/*
 * Loop step built on WhileActivityBase that differs from the plain while loop only in how it
 * starts.
 */
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class UntilActivity : WhileActivityBase
{
   //===================================================================================

   public static readonly string Name = Strings.DoWhileCycleText;

   //===================================================================================

   public UntilActivity() : base()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override void Execute(NativeActivityContext context)
   {
      // Instead of scheduling the condition first, it calls OnConditionComplete with no completed
      // instance and a result of true, as if the condition had already passed.
      OnConditionComplete(context, null, true);
   }

   //===================================================================================
}
