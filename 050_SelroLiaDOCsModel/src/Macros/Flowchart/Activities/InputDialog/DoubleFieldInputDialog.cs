/*
 * Numeric field of an input dialog that takes a double default value and a count of decimal
 * places; both are evaluated at execution and passed to the dialog.
 */
using System.Activities;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public sealed class DoubleFieldInputDialog : ValueFieldInputDialog
{
   public static readonly string ItemTypeName = SelroLia.DOCs.Resources.Strings.Texts.DoubleValueText;

   public DoubleFieldInputDialog() : base()
   {
      // Preset to 3, so the runtime value matches the DefaultValue attribute shown in the
      // designer.
      DecimalPlaces = new InArgument<int>(3);
   }

   //===================================================================================

   public override string TypeName => ItemTypeName;

   [DefaultValue(null)]
   public InArgument<double> DefaultValue { get; set; }
   
   [DefaultValue(3)]
   public InArgument<int> DecimalPlaces { get; set; }

   //===================================================================================

   protected override void AddToDialog(NativeActivityContext context)
   {
      InputDialog.AddDouble(FieldName.Get(context), DefaultValue.Get(context), DecimalPlaces.Get(context), IsRequired);
   }
}
