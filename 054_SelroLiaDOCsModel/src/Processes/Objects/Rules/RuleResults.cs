/*
 * Concrete outcomes of a rule check. FailureRuleResult carries a read-only collection of failure
 * details, and SuccessRuleResult carries nothing. The two answer IsSuccessResult with false and
 * true respectively.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Validation;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	#region FailureRuleResult

	public sealed class FailureRuleResult : CheckRuleResult
	{
		/// <summary>
		/// Gives a failure with no details, so Details is never null.
		/// </summary>
		internal FailureRuleResult()
		{
			Details = Array.Empty<FailureRuleResultDetail>();
		}

		/// <summary>
		/// A single detail is required; null throws instead of producing an empty failure.
		/// </summary>
		public FailureRuleResult(FailureRuleResultDetail detail)
		{
			if (detail == null)
			{
				throw new ArgumentNullException(nameof(detail));
			}

			Details = new[] { detail };
		}

		public FailureRuleResult(IEnumerable<FailureRuleResultDetail> details)
		{
			if (details == null)
			{
				throw new ArgumentNullException(nameof(details));
			}

			//Проверка что обьект равен ReadOnlyCollection<FailureRuleResultDetail>, нужен, чтоб не дублировать усилия по фильтрации вложеннных деталей.
			//В случае самостоятельного создания id аргументом, в параметре типа IEnumerable<FailureRuleResultDetail>, выкидываем null объекты.
			IReadOnlyCollection<FailureRuleResultDetail> detailsReadonly;
			// A collection that already implements IReadOnlyCollection and holds no nulls is
			// stored as is, without copying. Anything else is copied into an array with the nulls
			// removed. For example, a List of [a, null, b] is a read-only collection but contains
			// null, so Details becomes the array [a, b].
			if (!(details is IReadOnlyCollection<FailureRuleResultDetail> d)
				|| !d.All(detail => detail != null))
			{
				detailsReadonly = details.Where(detail => detail != null).ToArray();
			}
			else
			{
				detailsReadonly = d;
			}

			Details = detailsReadonly;
		}

		/// <summary>
		/// Детали ошибки
		/// </summary>
		public IReadOnlyCollection<FailureRuleResultDetail> Details { get; }

		internal sealed override Boolean IsSuccessResult() => false;
	}

	#endregion FailureRuleResult

	#region SuccessRuleResult

	public sealed class SuccessRuleResult : CheckRuleResult
	{
		internal sealed override Boolean IsSuccessResult() => true;
	}

	#endregion
}
