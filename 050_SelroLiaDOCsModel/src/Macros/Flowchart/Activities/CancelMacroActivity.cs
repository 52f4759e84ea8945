/*
 * Workflow step that takes no arguments and, when run, calls Cancel on the macro provider taken
 * from the activity context, producing no result.
 */
using System.Activities;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;



namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    public sealed class CancelMacroActivity : CodeActivity
    {
        public static readonly string Name = Resources.Strings.Texts.CancelMacroText;



        public CancelMacroActivity()
        {
            DisplayName = Name;
        }



        protected override void Execute(CodeActivityContext context)
        {
            context.GetMacroProvider().Cancel();
        }
    }
}
