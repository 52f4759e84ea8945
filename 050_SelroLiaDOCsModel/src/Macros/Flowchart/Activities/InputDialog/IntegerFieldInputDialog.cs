/*
 * Integer field of an input dialog that adds an integer entry built from the evaluated field name,
 * the integer default value and the required flag.
 */
using System.Activities;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public sealed class IntegerFieldInputDialog : ValueFieldInputDialog
{
   public static readonly string ItemTypeName = SelroLia.DOCs.Resources.Strings.Texts.IntegerValueText;

   //===================================================================================

   public override string TypeName => ItemTypeName;

   [DefaultValue(null)]
   public InArgument<int> DefaultValue { get; set; }
	
	//===================================================================================
	
	protected override void AddToDialog(NativeActivityContext context)
   {
      // Each argument is evaluated against the running context, so any expressions bound to
      // FieldName or DefaultValue are resolved at this point.
      InputDialog.AddInteger(FieldName.Get(context), DefaultValue.Get(context), IsRequired);
   }

	//===================================================================================
}
