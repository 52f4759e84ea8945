/*
 * Abstract base that adds nothing to FieldInputDialog; it groups the dialog steps derived from it.
 */
namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities.InputDialog;

public abstract class CommonFieldInputDialog : FieldInputDialog
{
}
