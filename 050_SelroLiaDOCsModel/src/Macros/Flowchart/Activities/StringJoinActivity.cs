/*
 * Workflow step that joins the Values sequence into one string, inserting the string form of
 * Separator between the elements.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class StringJoinActivity : CodeActivity<object>
{
   //===================================================================================

   public static readonly string Name = Strings.StringJoinText;

   //===================================================================================

   [DefaultValue(null)]
   public InArgument<IEnumerable<object>> Values { get; set; }

   [DefaultValue(null)]
   public InArgument<object> Separator { get; set; }

   //===================================================================================

   public StringJoinActivity()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override void CacheMetadata(CodeActivityMetadata metadata)
   {
      // Validation covers only Values; Separator is not checked here.
      metadata.VerifyArgument(Values, Strings.ValuesText);

      base.CacheMetadata(metadata);
   }

   protected override object Execute(CodeActivityContext context)
   {
      try
      {
         var values = Values.Get(context);
         // string.Join treats a null separator as empty, so values 1 and 2 give "12", and with
         // separator "-" they give "1-2". Null elements count as empty strings. A null Values
         // sequence makes ToArray throw, and that exception is wrapped in ActivityException.
         return string.Join(Separator.Get(context)?.ToString(), values.ToArray());
      }
      catch (Exception exception)
      {
         throw new ActivityException(this, exception);
      }
   }

   //===================================================================================
}
