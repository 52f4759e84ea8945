/*
 * Refuses to save a template flowchart macro unless its code is non-empty and ActivityManager.Load
 * returns a result for it. Only then does the base flowchart save logic run.
 */
using SelroLia.DOCs.Model.Macros.Flowchart.Managers;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Macros
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    /// <summary>
    /// Шаблонный макрос на языке блок-схем, используемый для реализации расширений рабочего пространства
    /// </summary>
    public class TemplateFlowchartMacro : FlowchartMacro
    {
        internal TemplateFlowchartMacro(MacroReference reference) : base(reference)
        {
        }
        
        /// <inheritdoc />
        protected override bool OnSaving()
        {
            var code = Code.Value;
            // An empty code string short-circuits before Load. Any other code must load to a
            // non-null result, or saving throws.
            if (string.IsNullOrEmpty(code) || ActivityManager.Load(code, false, false) == null)
            {
                throw new System.InvalidOperationException(Messages.EmptyTemplateCodeMessage);
            }

            return base.OnSaving();
        }
    }
}
