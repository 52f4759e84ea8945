/*
 * Represents a rule check's outcome. The Get factories return the shared Success instance when no
 * failure details are given, and otherwise wrap the details in a new FailureRuleResult.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	public abstract class CheckRuleResult
	{
		public static CheckRuleResult Success { get; } = new SuccessRuleResult();
		public static CheckRuleResult Failure { get; } = new FailureRuleResult();

		public bool IsSuccess { get; }

		internal abstract Boolean IsSuccessResult();
		
		internal CheckRuleResult()
		{
			// Runs before a subclass constructor body, so an override must not read fields set by
			// the subclass.
			IsSuccess = IsSuccessResult();
		}
		
		public static CheckRuleResult Get( IEnumerable<FailureRuleResultDetail> fails ) => fails.IsNullOrEmpty()
			? Success
			: new FailureRuleResult( fails );
		public static CheckRuleResult Get( FailureRuleResultDetail fail ) => fail == null
			? Success
			: new FailureRuleResult( fail );
	}
}
