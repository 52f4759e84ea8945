/*
 * Workflow step that takes no arguments and, when run, calls Break on the macro provider obtained
 * from the activity context, returning nothing to the flowchart.
 */
using System.Activities;

using System.ComponentModel;

using SelroLia.DOCs.Model.Macros.Flowchart.Extensions;



namespace SelroLia.DOCs.Model.Macros.Flowchart.Activities
{
    public sealed class BreakMacroActivity : CodeActivity
    {
        public static readonly string Name = Resources.Strings.Texts.BreakMacroText;



        public BreakMacroActivity()
        {
            DisplayName = Name;
        }



        protected override void Execute(CodeActivityContext context)
        {
            context.GetMacroProvider().Break();
        }
    }
}
