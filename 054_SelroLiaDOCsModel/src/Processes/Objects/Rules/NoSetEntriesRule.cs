using Texts = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Parameters;


namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	/// <summary>
	/// Проверяет наличие записей в наборах ролей при создании процесса
	/// </summary>
	public sealed class NoSetEntriesRule : Rule<CreateWorkflowContext>
	{
		/// <summary>
		/// Shared instance, used only to ask whether role sets are required for this workflow.
		/// </summary>
		private static readonly SetNecessityRule _additionalRule = new SetNecessityRule();

		/// <summary>
		/// Уникальный глобальный идентификатор правила
		/// </summary>
		public static readonly Guid RuleGuid = new Guid("E06099E6-8414-43EA-A624-DDBE0A3AFE49");

		/// <summary>
		/// Уникальный глобальный идентификатор правила
		/// </summary>
		public override Guid Guid
		{
			get
			{
				return NoSetEntriesRule.RuleGuid;
			}
		}

		/// <summary>
		/// Имя правила
		/// </summary>
		public override string Name => Texts.CheckingRolesInSetsText;

		/// <summary>
		/// Комментарий
		/// </summary>
		public override string Comment => Texts.ForAllRolesMustBeAssociatedSetOfRolesText;

		/// <summary>
		/// Проверяет правило
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <returns>Результат проверки правила</returns>
		public override CheckRuleResult CheckRule(CreateWorkflowContext context)
		{
			#region Выходим из метода, если наборы ролей не требуются и в контексте нет наборов ролей

			// The rule is skipped only when sets are not required and none were supplied; if sets
			// were supplied they are checked even when not required.
			if (_additionalRule.CheckRule(context).IsSuccess && context.RolesMaps.Count == 0)
			{
				return CheckRuleResult.Success;

			} // if

			#endregion

			#region Формируем перечень ролей из процедуры

			var checkedRolesList = context.Procedure.ExtendedDataAdapter.GetParameters()
				.SelectMany(p => p) // отберём все параметры
				.OfType<ParameterSetValue>() // отфильтруем наборы ролей
				.Select(p => p.RoleName) // сформируем список ролей из процедур
				.ToArray();

			if (checkedRolesList.Length == 0)
			{
				return CheckRuleResult.Success;
			}

			#endregion

			#region Формируем перечень доступных ролей из наборов ролей

			// Role names from all supplied sets are merged, so a role may come from any set.
			var availableRoles = context.RolesMaps.SelectMany(o => o.Roles) // получим список всех ролей
					.Select(o => o.Name.Value) // достанем значения имён ролей
					.Distinct() // уберём повторяющиеся роли
					.Where(o => !string.IsNullOrEmpty(o)) // отфильтруем те, у которых пустое имя
					.ToArray();

			#endregion
			#region Проверим соответствие ролей

			// Every role name that the procedure's set parameters refer to must be present; a
			// single missing one fails the rule with one general detail.
			if (!checkedRolesList.All(o => availableRoles.Contains(o)))
			{
				return CheckRuleResult.Get(new FailureRuleResultDetail(Texts.NotFoundRelatedRolesText, Texts.SomeOfRolesIsNotFoundInAssociatedSetsOfRolesText, false));
			}

			#endregion

			return CheckRuleResult.Success;
		}
	} // class NoSetEntriesRule
} // namespace SelroLia.DOCs.Model.Processes.Objects.Rules
