using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.References.Procedures;
using Texts = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	/// <summary>
	/// Правило проверки возможности создания процедуры. Проверяет наличие исключения
	/// </summary>
	public sealed class ExceptionHandlingRule : Rule<CreateProcessContext>
	{
        /// <summary>
        /// Уникальный глобальный идентификатор правила
        /// </summary>
		public static readonly Guid RuleGuid = new Guid("BC665F4E-04D0-425E-A0AD-0E55630EFD05");

		/// <summary>
        /// Уникальный глобальный идентификатор правила
        /// </summary>
		public override Guid Guid
		{
			get { return ExceptionHandlingRule.RuleGuid; }
		}

		/// <summary>
		/// Имя правила
		/// </summary>
		public override string Name
		{
			get { return Texts.Rules_ExceptionHandlingRule_Name; }
		}

		/// <summary>
		/// Комментарий
		/// </summary>
		public override string Comment
		{
			get { return Texts.Rules_ExceptionHandlingRule_Comment; }
		}

        /// <summary>
        /// Предупреждение (true) / Ошибка (false)
        /// </summary>
        public override bool IsWarning
        {
            // A missing exception state gives a warning only, so creation can continue.
            get { return true; }
        }


		/// <summary>
		/// Проверяет правило
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <returns>Результат проверки правила</returns>
		public override CheckRuleResult CheckRule(CreateProcessContext context)
		{
			// A null context or procedure is reported as a result detail instead of thrown.
			if (context == null)
			{
				return CheckRuleResult.Get(new NullReferenceObjectResultDetail("CreateProcessContext"));
			}
			else if(context.Procedure == null)
			{
				return CheckRuleResult.Get(new NullReferenceObjectResultDetail("Procedure"));
			}

			// Passes only if the procedure has at least one state of the exception class.
			var states = context.Procedure.ProcedureStatesReference.FindByClass<ExceptionObject>(StateTypes.Keys.Exception).ToArray();

			if (states.Length == 0)
			{
				return CheckRuleResult.Get(new ProcedureNoExceptionResultDetail(context.Procedure));
			}

			return CheckRuleResult.Success;
		}
	}
}
