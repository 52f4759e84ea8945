/*
 * Date field of an input dialog that, on execution, adds a date entry to the dialog using the
 * evaluated field name, the default value and the required flag.
 */
using System.Activities;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public sealed class DateFieldInputDialog : DateTimeBaseFieldInputDialog
{
   public static readonly string ItemTypeName = SelroLia.DOCs.Resources.Strings.Texts.DateParameterTypeText;

   public override string TypeName => ItemTypeName;

   protected override void AddToDialog(NativeActivityContext context)
   {
      InputDialog.AddDate(FieldName.Get(context), DefaultValue.Get(context), IsRequired);
   }
}
