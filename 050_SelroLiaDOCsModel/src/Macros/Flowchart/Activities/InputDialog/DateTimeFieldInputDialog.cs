/*
 * Date-and-time field of an input dialog. It differs from the date field by an optional Mask
 * string, which is passed to the dialog together with the name, the default value and the required
 * flag.
 */
using System.Activities;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public sealed class DateTimeFieldInputDialog : DateTimeBaseFieldInputDialog
{
   public static readonly string ItemTypeName = SelroLia.DOCs.Resources.Strings.Texts.DateTimeParameterTypeText;

   public override string TypeName => ItemTypeName;

   [DefaultValue(null)]
   public InArgument<string> Mask { get; set; }

   protected override void AddToDialog(NativeActivityContext context)
   {
      InputDialog.AddDateTime(FieldName.Get(context), DefaultValue.Get(context), IsRequired, Mask.Get(context));
   }
}
