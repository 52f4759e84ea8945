/*
 * Workflow loop that runs its Body action once per element of the Values sequence. Execute creates
 * an enumerator and stores it in an implementation variable. Each time the body completes, control
 * re-enters through the cached OnChildComplete callback, which reads the enumerator back and
 * schedules the next element. ActivityContextHelper.CycleMoveNext decides whether to continue, and
 * it receives MoveNext and Dispose as delegates.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class ForEachActivity<T> : NativeActivity
{
   //===================================================================================

   public static readonly string Name = Strings.ForEachCycleText;

   //===================================================================================

   [DefaultValue(null)]
   public InArgument<IEnumerable<T>> Values { get; set; }

   [Browsable(false)]
   [ActivityExpression]
   [DefaultValue(null)]
   public ActivityAction<T> Body { get; set; }

   //===================================================================================

   private readonly Variable<IEnumerator<T>> _valuesEnumerator;

   /// <summary>
   /// Created once in the constructor, so every scheduled body run uses the same callback delegate.
   /// </summary>
   private readonly CompletionCallback OnChildComplete;

   //===================================================================================

   public ForEachActivity()
   {
      DisplayName = Name;

      _valuesEnumerator = new Variable<IEnumerator<T>>();

      Body = new ActivityAction<T>
      {
         DisplayName = Strings.ActionText,
         Argument = new DelegateInArgument<T>("item"),
      };

      OnChildComplete = InternalExecute;
   }

   //===================================================================================

   protected override void CacheMetadata(NativeActivityMetadata metadata)
   {
      metadata.VerifyArgument(Values, Strings.ValuesText);
      metadata.AddImplementationVariable(_valuesEnumerator);
      metadata.AddDelegate(Body);

      // A blank name for the item argument is reported as a validation error in the designer.
      if (string.IsNullOrWhiteSpace(Body.Argument.Name))
         metadata.AddValidationArgumentError(Strings.ValueText);

      base.CacheMetadata(metadata);
   }
   protected override void Execute(NativeActivityContext context)
   {
      try
      {
         // With no handler in the body there is nothing to schedule, so the loop ends without
         // enumerating Values.
         if (Body?.Handler == null)
            return;

         // A null sequence raises ArgumentNullException, which the catch below wraps in an
         // ActivityException tied to this activity.
         var valueEnumerator = (Values.Get(context) ?? throw new ArgumentNullException(nameof(Values))).GetEnumerator();
         _valuesEnumerator.Set(context, valueEnumerator);

         // The first call passes no completed instance, because no body run has finished yet.
         ExecuteBody(context, null, valueEnumerator);
      }
      catch (Exception exception)
      {
         throw new ActivityException(this, exception);
      }
   }

   void InternalExecute(NativeActivityContext context, ActivityInstance completedInstance)
   {
      var valueEnumerator = _valuesEnumerator.Get(context);
      ExecuteBody(context, completedInstance, valueEnumerator);
   }

   void ExecuteBody(NativeActivityContext context, ActivityInstance? completedInstance, IEnumerator<T> valueEnumerator)
   {
      if (!ActivityContextHelper.CycleMoveNext(context, completedInstance, valueEnumerator.MoveNext, valueEnumerator.Dispose))
         return;

      // Schedules one body run with the current element; when that run completes, InternalExecute
      // repeats the cycle.
      context.ScheduleAction(Body, valueEnumerator.Current, OnChildComplete);
   }

   //===================================================================================
}
