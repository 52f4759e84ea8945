/*
 * Checks at workflow creation that executors are assigned and active. First, every role in the
 * procedure's set must have an entry in UsedExecutors whose user exists and is not a disconnected
 * user. Only if that pass finds nothing, and PredefinedExecutorsExistenceRule also succeeds, are
 * predefined non-user executors checked the same way. Every problem becomes a
 * SystemFailureRuleDetail.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Platform.Services;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects.Rules;
using SelroLia.DOCs.Model.Processes.Validation;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Processes.Resources;

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	/// <summary>
	/// Проверяет процесс на наличие назаначенных исполнителей в наборе ролей.
	/// </summary>
	public class UsedExecutorsExistenceRule : Rule<CreateWorkflowContext>
	{
		public static readonly Guid RuleGuid = new Guid("8604DE42-87CB-4310-A819-DD8E3E926E32");

		#region Overrides of Rule

		public override Guid Guid => RuleGuid;

		public override String Name => Resources.Strings.Texts.Rules_UsedExecutorsExistenceRule_Name;

		public override String Comment => Resources.Strings.Texts.Rules_UsedExecutorsExistenceRule_Comment;

		/// <summary>
		/// Only whether this rule succeeds is used, to decide whether the second pass runs. Its own
		/// details are never returned.
		/// </summary>
		private static readonly PredefinedExecutorsExistenceRule _additionalRule =
			new PredefinedExecutorsExistenceRule();

		public override CheckRuleResult CheckRule(CreateWorkflowContext context)
		{
			List<FailureRuleResultDetail> failDetails = new List<FailureRuleResultDetail>();

			var setRoles = context.Procedure.GetSetRoles(true).ToArray();
			foreach (var role in setRoles)
			{
				bool roleFound = false;
				// Every matching entry is inspected, so a role listed several times can add
				// several details. A null user gives the no-executor text, and a disconnected user
				// gives the disabled-user text.
				foreach (RoleExecutorCollectionItem item in context.UsedExecutors)
				{
					if (item.Role == role)
					{
						roleFound = true;
						var user = item.User;
						if (user == null)
						{
							failDetails.Add(new SystemFailureRuleDetail(
								String.Format(Resources.Strings.Texts.Rules_UsedExecutorsExistenceRule_NoExecutorFail_Format,
									role)));
						}
						else if (user.Class.IsDisconnectedUser)
						{
							failDetails.Add(new SystemFailureRuleDetail(
								String.Format(Resources.Strings.Texts.ForRoleDisabledUserSpecifiedText,
									role)));
						}
					}
				}

				// A role with no entry at all gets the same no-executor text as one whose user is
				// null.
				if (!roleFound)
				{
					failDetails.Add(new SystemFailureRuleDetail(
						String.Format(Resources.Strings.Texts.Rules_UsedExecutorsExistenceRule_NoExecutorFail_Format,
							role)));
				}
			}

			// First-pass failures are returned at once, so neither the helper rule nor the second
			// pass runs.
			if (failDetails.Count > 0)
			{
				return new FailureRuleResult(failDetails);
			}

			// A null result from the helper rule counts as success.
			bool criticalRoleProblem = !(_additionalRule.CheckRule(context) ?? CheckRuleResult.Success).IsSuccess;

			if (!criticalRoleProblem)
			{
				foreach (PredefinedExecutorItem usedExecutor in context.AvailablePredefinedExecutors)
				{
					// Only executors that are not users, such as roles, are matched against
					// UsedExecutors.
					if (usedExecutor.Executor.IsUser)
					{
						continue;
					}
					foreach (RoleExecutorCollectionItem roleExecutor in context.UsedExecutors)
					{
						// Only the first matching UsedExecutors entry is examined, because every
						// path after a match ends in break.
						if(roleExecutor.Role != usedExecutor.Executor)
						{
							continue;
						}
						
						var user = roleExecutor.User;
						if (user == null)
						{
							failDetails.Add(new SystemFailureRuleDetail(String.Format(
								Resources.Strings.Texts.Rules_UsedExecutorsExistenceRule_NoExecutorFail_Format,
								roleExecutor.Role)));
							break;
						}

						if (!user.Class.IsDisconnectedUser)
						{
							break;
						}

						failDetails.Add(new SystemFailureRuleDetail(
							String.Format(Resources.Strings.Texts.ForRoleDisabledUserSpecifiedText,roleExecutor.Role)));
						break;
					}
				}
			}

			// failDetails holds only second-pass problems here, because first-pass problems
			// returned earlier.
			return CheckRuleResult.Get(failDetails);
		}

		#endregion Overrides of Rule
	}
}
