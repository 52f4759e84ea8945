/*
 * Workflow step that evaluates Condition and runs Then only when the condition yields true.
 * Execute schedules the condition, and its result arrives in OnActivityCompleted, which checks the
 * type and schedules Then. A false result completes the activity without running anything else.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;
using Messages = SelroLia.DOCs.Resources.Strings.Messages;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class IfActivity : NativeActivity
{
   //===================================================================================

   public static readonly string Name = Strings.IfText;

   //===================================================================================

   [Browsable(false)]
   [ActivityExpression]
   [DefaultValue(null)]
   public Activity<object> Condition { get; set; }

   [Browsable(false)]
   [ActivityExpression]
   [DefaultValue(null)]
   public Activity Then { get; set; }

   //===================================================================================

   public IfActivity()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override void CacheMetadata(NativeActivityMetadata metadata)
   {
      // A missing Condition is reported at validation time under the condition caption.
      metadata.VerifyActivity(Condition, Strings.ConditionText);

      base.CacheMetadata(metadata);
   }

   //===================================================================================

   protected override void Execute(NativeActivityContext context)
   {
      context.ScheduleActivity(Condition, OnActivityCompleted);
   }

   void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
   {
      try
      {
         // Only a boxed bool is accepted. Any other result type raises FormatException naming the
         // type found and Boolean, and the catch then wraps it in ActivityException.
         if (!(result is bool valueResult))
            throw new FormatException(string.Format(Messages.TypeNotMatchError, result.GetType(), typeof(bool).Name));

         if (valueResult)
         {
            // If Then is unset, a true condition completes the activity without scheduling
            // anything.
            if (Then != null)
               context.ScheduleActivity(Then);
         }
      }
      catch (Exception exception)
      {
         throw new ActivityException(this, exception);
      }
   }

   //===================================================================================
}
