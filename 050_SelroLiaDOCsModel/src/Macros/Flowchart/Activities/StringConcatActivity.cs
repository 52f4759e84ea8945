/*
 * Workflow step that concatenates the results gathered by its sequence base into one string and
 * stores it in Result.
 */
using System;
using System.Activities;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class StringConcatActivity : SequenceResultActivityReturnBase
{
   //===================================================================================

   public static readonly string Name = Strings.StringConcatText;

   //===================================================================================

   public StringConcatActivity() : base()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override void ExecuteActivity(NativeActivityContext context)
   {
      try
      {
         // A null or empty result list gives null rather than an empty string. Otherwise the
         // ToString of each value is joined, with null items adding nothing, so results 1, null
         // and "a" give "1a".
         var strValues = ActivitiesResult.IsNullOrEmpty() ? null : (object)string.Concat(ActivitiesResult.Select(v => v?.ToString()).ToArray());

         Result.Set(context, strValues);
      }
      catch (Exception e)
      {
         throw new ActivityException(this, e);
      }
   }

   //===================================================================================
}
