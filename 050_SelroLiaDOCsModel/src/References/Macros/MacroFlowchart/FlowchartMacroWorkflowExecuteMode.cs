/*
 * Whether a flowchart macro workflow runs in the application or through an invoker, directly or
 * async.
 */
namespace SelroLia.DOCs.Model.References.Macros.MacroFlowchart
{
    public enum FlowchartMacroWorkflowExecuteMode
    {
        Application,
        Invoker,
        InvokerAsync
    }
}
