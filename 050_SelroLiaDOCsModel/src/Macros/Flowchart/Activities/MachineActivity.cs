/*
 * Workflow step that yields a boolean telling whether the configured place of execution is the
 * client. The Machine argument holds a MachineTypeActionType value. EnumManager checks it during
 * metadata caching, and ExpressionHelper resolves it at run time.
 */
using System;
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Elements;
using SelroLia.DOCs.Model.Macros.Flowchart.Classes;
using SelroLia.DOCs.Model.Macros.Flowchart.Helpers;
using Strings = SelroLia.DOCs.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities;

public sealed class MachineActivity : CodeActivity<object>, IMachineActivity
{
   //===================================================================================

   public static readonly string Name = Strings.PlaceOfExecutionCodeText;

   //===================================================================================

   [Browsable(false)]
   [DefaultValue(null)]
   public InArgument<string> Machine { get; set; }

   //===================================================================================

   public MachineActivity()
   {
      DisplayName = Name;
   }

   //===================================================================================

   protected override void CacheMetadata(CodeActivityMetadata metadata)
   {
      // Validates Machine against MachineTypeActionType, passing the metadata by reference as
      // EnumManager requires.
      EnumManager.CacheMetadata<MachineTypeActionType>(ref metadata, Machine, Strings.PlaceOfExecutionCodeText);

      base.CacheMetadata(metadata);
   }

   protected override object Execute(CodeActivityContext context)
   {
      try
      {
         // Client is passed as the fallback to GetEnumValue. The comparison gives true for Client
         // and false for any other type, and that result is returned boxed as object.
         return ExpressionHelper.GetEnumValue(context, Machine, MachineTypeActionType.Client) == MachineTypeActionType.Client;
      }
      catch (Exception exception)
      {
         throw new ActivityException(this, exception);
      }
   }

   //===================================================================================
}
