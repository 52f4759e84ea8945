/*
 * Checkbox field of an input dialog that adds a flag with the evaluated name and boolean default;
 * the last argument passed to AddFlag is always false.
 */
using System.Activities;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public sealed class FlagFieldInputDialog : ValueFieldInputDialog
{
   public static readonly string ItemTypeName = SelroLia.DOCs.Resources.Strings.Texts.CheckBoxText;

   public override string TypeName => ItemTypeName;

   [DefaultValue(false)]
   public InArgument<bool> DefaultValue { get; set; }

   protected override void AddToDialog(NativeActivityContext context)
   {
      InputDialog.AddFlag(FieldName.Get(context), DefaultValue.Get(context), IsRequired, false);
   }
}
