using System;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	/// <summary>
	/// Правило проверки существования предопределённых исполнителей у состояний, по опредёленным типам.
	/// Если такие исполнители не найдены, проверка не проходит
	/// </summary>
	public sealed class PredefinedExecutorsExistenceRule : Rule<CreateProcessContext>
	{
		/// <summary>
		/// Уникальный глобальный идентификатор правила
		/// </summary>
		public static readonly Guid RuleGuid = new Guid("33FE0A1A-785F-463F-B4E5-5739E3366AE1");

		/// <summary>
		/// Уникальный глобальный идентификатор правила
		/// </summary>
		public override Guid Guid
		{
			get
			{
				return PredefinedExecutorsExistenceRule.RuleGuid;
			}
		}

		/// <summary>
		/// Имя правила
		/// </summary>
		public override string Name
		{
			get
			{
				return Texts.Rules_PredefinedExecutorsExistenceRule_Name;
			}
		}

		/// <summary>
		/// Комментарий
		/// </summary>
		public override string Comment
		{
			get
			{
				return Texts.Rules_PredefinedExecutorsExistenceRule_Comment;
			}
		}

		/// <summary>
		/// Проверяет правило
		/// </summary>
		/// <param name="context">Контекст</param>
		/// <returns>Результат проверки правила</returns>
		public override CheckRuleResult CheckRule(CreateProcessContext context)
		{
			// The list is created only on the first failure, so a clean check passes null to
			// CheckRuleResult.Get.
			var results = default(System.Collections.Generic.List<FailureRuleResultDetail>);

			foreach (PredefinedExecutorItem item in context.AvailablePredefinedExecutors)
			{
				// A state whose predefined executor is missing or a disconnected user fails; each
				// such state yields its own detail.
				if ((item.Executor == null) || item.Executor.Class.IsDisconnectedUser)
				{
					(results ?? (results = new System.Collections.Generic.List<FailureRuleResultDetail>())).Add(new ProcessPredefinedExecutorsDetail(item.State));
				}
			}

			return CheckRuleResult.Get(results);
		}
	}
}
