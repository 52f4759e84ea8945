/*
 * Base for dialog fields that carry a field name and a required flag; validation reports a missing
 * name.
 */
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public abstract class ValueFieldInputDialog : FieldInputDialog
{
   [DefaultValue(null)]
   public InArgument<string> FieldName { get; set; }
	
	[DefaultValue(false)]
   public bool IsRequired { get; set; }

   protected override void CacheMetadata(NativeActivityMetadata metadata)
   {
      // Reads the design-time value of FieldName; a null, empty or whitespace name adds a
      // validation error under the field name caption.
      if (string.IsNullOrWhiteSpace(FieldName.ToValue()))
      {
         metadata.AddValidationArgumentError(SelroLia.DOCs.Resources.Strings.Texts.FieldNameText);
      }

      base.CacheMetadata(metadata);
   }
}
