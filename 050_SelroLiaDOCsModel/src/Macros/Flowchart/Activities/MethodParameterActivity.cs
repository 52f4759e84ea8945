/*
 * Returns macro parameters from the flowchart macro context: IsOne chooses between one parameter's
 * accessor value, picked by a 1-based Index, and an array of all parameter entries. CacheMetadata
 * checks Index only when IsOne is true at design time. Any failure during Execute is rethrown as
 * an ActivityException tied to this activity.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class MethodParameterActivity : CodeActivity<object>, IIsOneModeActivity
{
   //===================================================================================

   public static readonly string Name = Strings.GetMethodParameterText;

   //===================================================================================

   [DefaultValue(false)]
   public InArgument<bool> IsOne { get; set; }

   /// <summary>
   /// 1-based position of the parameter to return, read only in single-parameter mode.
   /// </summary>
   public InArgument<int> Index { get; set; }

   //===================================================================================

   public MethodParameterActivity()
   {
      DisplayName = Name;

      IsOne = new InArgument<bool>(true);
      Index = new InArgument<int>(1);
   }

   //===================================================================================

   protected override void CacheMetadata(CodeActivityMetadata metadata)
   {
      // The index is only required when IsOne is true at design time, since Execute reads it
      // only when IsOne is true.
      if (IsOne.ToValue())
         metadata.VerifyArgument(Index, Strings.IndexText);

      base.CacheMetadata(metadata);
   }

   protected override object Execute(CodeActivityContext context)
   {
      try
      {
         bool isOne = IsOne.Get(context);

         var parameters = context.GetFlowchartMacroContext().Parameters;

         if (isOne)
         {
            int i = Index.Get(context);

            // An out-of-range index yields null instead of throwing; with 3 parameters, Index 0 or
            // 4 returns null.
            if (i < 1 || i > parameters.Count)
               return null;

            // Index 1 maps to parameters[0], and this branch resolves the entry through
            // GetAccessorValue.
            return context.GetMacroContext().GetAccessorValue(parameters[i - 1]);
         }

         // The array branch returns the parameter entries themselves, not accessor values.
         return parameters.ToArray();
      }
      catch (Exception e)
      {
         // Wrapping ties the failure to this activity for the workflow runtime.
         throw new ActivityException(this, e);
      }
   }

   //===================================================================================
}
