/*
 * Runs validation rules against an object in parallel and returns only the failures. It also keeps
 * a static registry of rules keyed by process-context type, plus two fixed rule sets.
 * RegisterRule<T> adds a rule for context type T. GetRules<T> reads them, leaving out warning
 * rules unless asked. CheckRules executes a rule set and turns thrown exceptions into failures.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Objects;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.Processes.Service;
using SelroLia.DOCs.Model.Processes.Validation;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

#endregion Usings

namespace SelroLia.DOCs.Model.Processes.Objects.Rules
{
	#region Manager

	public static class RulesManager
	{
		#region Private Fields

		/// <summary>
		/// Filled by RegisterRule and read by GetRules. It maps each context type to its rule set.
		/// </summary>
		private static readonly Dictionary<Type, HashSet<Rule>> _rulesMap =
			new Dictionary<Type, HashSet<Rule>>();

		#endregion

		#region Public Fields

		public static readonly Rule[] CheckStructureRules =
		{
			new ProcedureStatesParametersRule(),
			new ProcedureStructureRule(),
			new ExceptionHandlingRule(),
			new ProcedureEventHandlerRule()
		};

		public static readonly Rule[] RunLinearRules =
		{
			new ProcedureAnyWorksRule()
		};

		#endregion

		#region Methods

		/// <summary>
		/// The first registration for T creates that type's set. Registering a rule equal by == to
		/// one already present throws InvalidOperationException instead of being silently ignored
		/// by the HashSet.
		/// </summary>
		public static void RegisterRule<T>(Rule rule)
			where T : CreateProcessContext
		{
			if (rule == null)
			{
				throw new ArgumentNullException();
			}

			var type = typeof(T);

			HashSet<Rule> newRules = null;
			if (!_rulesMap.TryGetValue(type, out var oldRules))
			{
				newRules = new HashSet<Rule>();
				_rulesMap.Add(type, newRules);
			}
			else
			{
				newRules = oldRules;
			}

			if (!newRules.Any(o => o == rule))
			{
				newRules.Add(rule);
			}
			else
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// An unregistered T gives an empty array. By default, rules with IsWarning set are left
		/// out. The result is always a new array.
		/// </summary>
		public static Rule[] GetRules<T>(bool supportWarnings = false) where T : CreateProcessContext
		{
			if (_rulesMap.TryGetValue(typeof(T), out var rules))
			{
				return !supportWarnings ?
					rules.Where(r => !r.IsWarning).ToArray() :
					rules.ToArray();
			}
			return Array.Empty<Rule>();
		}

		public static List<KeyValuePair<Rule, FailureRuleResult>> CheckRules<T>(Object @object)
			where T : CreateProcessContext
		{
			// Uses GetRules<T> with its default, so warning rules are not checked here.
			return CheckRules(GetRules<T>(), @object);
		}

		/// <summary>
		/// Each rule's result is added in completion order, so the list order need not match the
		/// input order. An empty list means every rule passed.
		/// </summary>
		public static List<KeyValuePair<Rule, FailureRuleResult>> CheckRules(IEnumerable<Rule> rules, object @object)
		{
			if (rules == null)
			{
				throw new ArgumentNullException(nameof(rules));
			}

			var breakedRules = new List<KeyValuePair<Rule, FailureRuleResult>>();
			var parallelOptions = new ParallelOptions();
			parallelOptions.MaxDegreeOfParallelism = Environment.ProcessorCount;

			// Distinct drops repeated rules and nulls are skipped, so each rule runs at most once.
			// At most ProcessorCount rules run at a time.
			Parallel.ForEach(rules.Distinct().Where(r => r != null), parallelOptions,
				(rule) =>
				{
					CheckRuleResult checkRuleResult;
					try
					{
						// A rule that returns null counts as a success.
						checkRuleResult = rule.CheckRule(@object) ?? CheckRuleResult.Success;
					}
					catch (Exception ex)
					{
						// A throwing rule is logged and recorded as a failure whose description
						// holds the full exception text, so the other rules still run.
						WorkflowDispatcherLog.Write(ex);

						var description = SelroLia.DOCs.Resources.Strings.Messages.DescriptionIsWrittenInLog + ":" + Environment.NewLine +
						ExceptionHelper.ExceptionToString(ex);

						checkRuleResult = new
							FailureRuleResult(new
							FailureRuleResultDetail(Resources.Strings.Texts.SystemFailureRuleDeatailName,
							description));
					}

					if (!checkRuleResult.IsSuccess)
					{
						// The list is shared by parallel workers, so adds are serialized with a
						// lock. Every non-success result is cast to FailureRuleResult.
						lock (breakedRules)
						{
							breakedRules.Add(new KeyValuePair<Rule, FailureRuleResult>(rule,
								(FailureRuleResult)checkRuleResult));
						}
					}
				});

			return breakedRules;
		}

		#endregion
	}

	#endregion Manager
}
