/*
 * Turns a search term into a time window bounded by task runs. GetServerItem finds the task
 * context through the macro context. It then sends an AND group of two terms created from the
 * source term. The first bound is the task's last successful execution time and the second is the
 * current execution time. The operator works only on the server path: local Compare and the single
 * server operation both throw.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;
using LogicalOperator = SelroLia.DOCs.Data.Search.LogicalOperator;
using TermGroup = SelroLia.DOCs.Data.Search.TermGroup;
using TermGroupItemType = SelroLia.DOCs.Data.Search.TermGroupItemType;

namespace SelroLia.DOCs.Model.Internal.Search
{
	/// <summary>
	/// Значение из интервала времени между двумя запусками регламентной задачи
	/// </summary>
	internal sealed class IntervalTaskRunOperator : ComparisonOperator
	{
		public IntervalTaskRunOperator()
		{
		}

		#region ComparisonOperatorType Type

		public override ComparisonOperatorType Type => ComparisonOperatorType.IntervalTaskRun;

		#endregion

		#region bool SupportsSecondOperand { get; }

		public override bool SupportsSecondOperand => false;

		#endregion

		#region override OperationType ServerOperationType { get; }

		internal override OperationType ServerOperationType => throw new NotSupportedException();

		#endregion

		#region bool Compare(object firstOperand, object secondOperand)

		public override bool Compare(object firstOperand, object secondOperand) => throw new NotSupportedException();

		#endregion

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			// Without a task context no window can be built, so the code falls through to the
			// throw below.
			if (TryGetServerTaskContext(formulaContext, out var serverTaskContext))
			{
				var extTermGroup = new TermGroup(TermGroupItemType.Default)
				{
					Operator = LogicalOperator.AND,
					Items = new List<TermGroupItem>(2),
				};

				var firstTerm = source.CreateSearchTerm();
				firstTerm.Operation = OperationType.GreaterThan;
				// The strict lower bound and inclusive upper bound make a half-open window: later
				// than the last success, up to and including the current run.
				firstTerm.Second = ValueOperand.Create(serverTaskContext.Task.LastSuccessExecuteTime);
				extTermGroup.Items.Add(firstTerm);

				var secondTerm = source.CreateSearchTerm();
				secondTerm.Operation = OperationType.LessThanOrEqual;
				secondTerm.Second = ValueOperand.Create(serverTaskContext.ExecuteTime);
				extTermGroup.Items.Add(secondTerm);

				return extTermGroup;
			}

			// The exception message carries the runtime type name of the context that held no task
			// context.
			throw new NotSupportedException(formulaContext?.GetType().FullName);
		}

		private static bool TryGetServerTaskContext(MacroContext formulaContext, out TaskActionContext serverTaskContext)
		{
			// The macro context may itself be the task context.
			serverTaskContext = formulaContext as TaskActionContext;

			if (serverTaskContext is null)
			{
				// Otherwise the context is looked up under this key, and a value of any other type
				// counts as absent.
				serverTaskContext = formulaContext["TaskActionContext"] as TaskActionContext;
			}

			return serverTaskContext != null;
		}

		public override string ToString() => Texts.IntervalTaskRunOperationText;
	}
}
