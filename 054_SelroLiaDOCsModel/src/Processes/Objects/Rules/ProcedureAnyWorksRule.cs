using System;
using System.Linq;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
    /// <summary>
    /// Правило проверки возможности создания процедуры. Проверяет наличие хотя бы одной работы в процедуре
    /// </summary>
    public sealed class ProcedureAnyWorksRule : Rule<CreateProcessContext>
    {
        /// <summary>
        /// Уникальный глобальный идентификатор правила
        /// </summary>
        public static readonly Guid RuleGuid = new Guid("389A8EEE-D5AC-40B4-A858-FD1630D2261F");

        /// <summary>
        /// Уникальный глобальный идентификатор правила
        /// </summary>
        public override Guid Guid
        {
            get { return ProcedureAnyWorksRule.RuleGuid; }
        }

        /// <summary>
        /// Имя правила
        /// </summary>
        public override string Name
        {
            get { return SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.Rules_ProcedureAnyWorksRule_Name; }
        }

        /// <summary>
        /// Комментарий
        /// </summary>
        public override string Comment
        {
            get { return SelroLia.DOCs.Model.Processes.Resources.Strings.Texts.Rules_ProcedureAnyWorksRule_Comment; }
        }

        /// <summary>
        /// Проверяет правило
        /// </summary>
        /// <param name="context">Контекст</param>
        /// <returns>Результат проверки правила</returns>
        public override CheckRuleResult CheckRule(CreateProcessContext context)
        {
            if (context == null)
            {
                return CheckRuleResult.Get(new NullReferenceObjectResultDetail("CreateProcessContext"));
            }
            else if (context.Procedure == null)
            {
                return CheckRuleResult.Get(new NullReferenceObjectResultDetail("Procedure"));
            }

            // Agreement states count as work here; a procedure made only of other state kinds
            // fails.
            if (!context.Procedure.ProcedureStates.Any(state => state.Class.IsWork || state.Class.IsAgreement))
            {
                return CheckRuleResult.Get(new ProcedureWorksEmptyResultDetail(context.Procedure));
            }

            return CheckRuleResult.Success;
        }
    }
}
