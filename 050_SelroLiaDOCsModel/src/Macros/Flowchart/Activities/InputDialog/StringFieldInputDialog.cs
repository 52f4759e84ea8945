/*
 * Text field of an input dialog that becomes either a plain string entry or a masked entry,
 * depending on whether a mask is supplied.
 */
using System.Activities;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public sealed class StringFieldInputDialog : ValueFieldInputDialog
{
   public StringFieldInputDialog() : base()
   {
      // Starts with an empty default, so a field with no configured default yields empty text.
      DefaultValue = new InArgument<string>(string.Empty);
   }
	
	public static readonly string ItemTypeName = SelroLia.DOCs.Resources.Strings.Texts.StringValueText;

   //===================================================================================

   public override string TypeName => ItemTypeName;

   [DefaultValue("")]
   public InArgument<string> DefaultValue { get; set; }
   
   [DefaultValue(false)]
   public bool IsMultiline { get; set; }

   [DefaultValue(null)]
   public InArgument<string> Mask { get; set; }

   //===================================================================================

   protected override void AddToDialog(NativeActivityContext context)
   {
      string mask = Mask.Get(context);

      // A null or empty mask gives a plain string field that honours IsMultiline. Any other mask
      // gives a masked field, and IsMultiline is not passed in that case.
      if (string.IsNullOrEmpty(mask))
      {
         InputDialog.AddString(FieldName.Get(context), DefaultValue.Get(context), IsMultiline, IsRequired);
      }
      else
      {
         InputDialog.AddMask(FieldName.Get(context), DefaultValue.Get(context), mask, IsRequired);
      }

   }

	//===================================================================================
}
