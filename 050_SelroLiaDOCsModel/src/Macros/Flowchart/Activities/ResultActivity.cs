/*
 * Workflow step that evaluates its Value expression and passes the outcome to the context's Return
 * extension.
 */
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class ResultActivity : NativeActivity
{
   //===================================================================================

   public static readonly string Name = Strings.SetResultText;

   //===================================================================================

   [Browsable(false)]
   [ActivityExpression]
   [DefaultValue(null)]
   public Activity<object> Value { get; set; }

   //===================================================================================

   public ResultActivity()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override void Execute(NativeActivityContext context)
   {
      // Without a Value expression the step returns null immediately and schedules nothing.
      if (Value == null)
      {
         context.Return(null);
         return;
      }

      // A child activity produces the value, so Return can only be called from the completion
      // callback, once the result exists.
      context.ScheduleActivity(Value, OnActivityCompleted);
   }

   void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
   {
      context.Return(result);
   }

   //===================================================================================
}
