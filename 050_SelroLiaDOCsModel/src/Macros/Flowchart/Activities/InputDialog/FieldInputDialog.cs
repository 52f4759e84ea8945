/*
 * Base for activities that each add one field to an InputDialog object. Execute only calls
 * AddToDialog, which each subclass implements for its own kind of field. The InputDialog property
 * is hidden from the designer and from serialization, so code has to assign it before the activity
 * runs.
 */
using System.Activities;
using System.ComponentModel;
using SelroLia.DOCs.Model.Macros.Flowchart.Activities.Base;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public abstract class FieldInputDialog : InnerActivity
{
   public FieldInputDialog()
   {
      // Calls the subclass override of TypeName; in each subclass shown here it returns a static
      // field.
      DisplayName = TypeName;
   }

   [Browsable(false)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public SelroLia.DOCs.Model.Macros.ObjectModel.InputDialog InputDialog { get; set;}

   [Browsable(false)]
   [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
   public abstract string TypeName { get; }

   protected abstract void AddToDialog(NativeActivityContext context);

   protected override void Execute(NativeActivityContext context)
   {
      AddToDialog(context);
   }

   public override string ToString()
   {
      return TypeName;
   }
}
