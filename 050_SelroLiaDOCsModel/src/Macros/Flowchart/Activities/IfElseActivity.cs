/*
 * Workflow step that evaluates Condition and schedules either Then or Else depending on the
 * result. The condition is scheduled from Execute and its value is handled in OnActivityCompleted,
 * so the branch is chosen only after the condition activity finishes.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;
using Messages = SelroLia.DOCs.Resources.Strings.Messages;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class IfElseActivity : NativeActivity
{
   //===================================================================================

   public static readonly string Name = Strings.IfElseText;

   //===================================================================================

   [Browsable(false)]
   [ActivityExpression]
   [DefaultValue(null)]
   public Activity<object> Condition { get; set; }

   [Browsable(false)]
   [ActivityExpression]
   [DefaultValue(null)]
   public Activity Then { get; set; }

   [Browsable(false)]
   [ActivityExpression]
   [DefaultValue(null)]
   public Activity Else { get; set; }

   //===================================================================================

   public IfElseActivity()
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

   protected override void Execute(NativeActivityContext context)
   {
      context.ScheduleActivity(Condition, OnActivityCompleted);
   }

   void OnActivityCompleted(NativeActivityContext context, ActivityInstance completedInstance, object result)
   {
      try
      {
         bool valueResult;

         // The result must be a boxed bool. For example, an integer 1 is not treated as true; it
         // raises FormatException naming the type found and Boolean, which the catch wraps in
         // ActivityException.
         if (result is bool resultValue)
         {
            valueResult = resultValue;
         }
         else
         {
            throw new FormatException(string.Format(Messages.TypeNotMatchError, result.GetType(), typeof(bool).Name));
         }

         if (valueResult)
         {
            if (Then != null)
               context.ScheduleActivity(Then);
         }
         else
         {
            // Either branch may be left unset, in which case that outcome completes the activity
            // without running anything.
            if (Else != null)
               context.ScheduleActivity(Else);
         }
      }
      catch (Exception exception)
      {
         throw new ActivityException(this, exception);
      }
   }

   //===================================================================================
}
