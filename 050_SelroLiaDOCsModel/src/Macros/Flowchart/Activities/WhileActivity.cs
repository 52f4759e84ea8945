/*
 * Loop step built on WhileActivityBase that starts by evaluating its condition.
 */
using System.Activities;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class WhileActivity : WhileActivityBase
{
   //===================================================================================

   public static readonly string Name = Strings.WhileCycleText;

   //===================================================================================

   public WhileActivity() : base()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override void Execute(NativeActivityContext context)
   {
      // Because it starts with ScheduleCondition, the condition is the first thing evaluated,
      // unlike UntilActivity, which starts from a result of true.
      ScheduleCondition(context);
   }

   //===================================================================================
}
