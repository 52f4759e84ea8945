/*
 * Time field of an input dialog that adds a time entry using the DateTime default inherited from
 * the date-time base, plus the field name and the required flag.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public sealed class TimeFieldInputDialog : DateTimeBaseFieldInputDialog
{
   public static readonly string ItemTypeName = SelroLia.DOCs.Resources.Strings.Texts.TimeParameterTypeText;

   public override string TypeName => ItemTypeName;

   protected override void AddToDialog(NativeActivityContext context)
   {
      InputDialog.AddTime(FieldName.Get(context), DefaultValue.Get(context), IsRequired);
   }
}
