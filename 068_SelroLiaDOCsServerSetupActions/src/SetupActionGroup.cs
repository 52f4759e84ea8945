/*
 * Ordered queue of setup steps that runs its children one at a time. It removes each child only
 * after it succeeds and, when a database is available, commits and reopens one shared session
 * between children. Cancellation is checked before each child; remaining children then stay
 * queued, yet the group still commits and raises Completed. A failing child makes the group raise
 * Failed, drop every remaining child and rethrow.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class SetupActionGroup : SetupAction, IEnumerable<SetupAction>
	{
		private readonly LinkedList<SetupAction> _actions = new LinkedList<SetupAction>();

		public SetupActionGroup(string name) : base(name)
		{
		}

		public SetupActionGroup(string name, bool visible) : base(name)
		{
			// The name-only constructor leaves Visible false.
			Visible = visible;
		}

		public bool IsEmpty => _actions.Count == 0;

		public override bool Visible { get; }

		public override int SelfWeight => 0;

		/// <summary>
		/// The group adds no weight of its own and sums its children recursively, with 0 when
		/// empty. For example, children weighing 1 and 1 plus a subgroup of three 1s give 5.
		/// </summary>
		public override int Weight => _actions.Select(action => action.Weight).DefaultIfEmpty(0).Sum();

		public void Add(SetupAction action)
		{
			_actions.AddLast(action);
			// Setting Parent makes the child's events pass through this group and lets it inherit
			// the group's database.
			action.Parent = this;
		}

		public void AddFirst(SetupAction action)
		{
			_actions.AddFirst(action);
			action.Parent = this;
		}

		public override void Run()
		{
			OnRunning(new ActionEventArgs(this));
			using (var session = Database != null ? new DatabaseSession(Database) : null)
			{
				while (_actions.First != null)
				{
					if (Token.IsCancellationRequested)
					{
						break;
					}
					try
					{
						var stopwatch = Stopwatch.StartNew();

						_actions.First.Value.Run();
						_actions.RemoveFirst();
						session?.CommitAndOpen();

						stopwatch.Stop();
						if (stopwatch.Elapsed >= _longOperationsTimeSpan)
						{
							// The message names the group and its ToString, not the child that
							// ran.
							var message = $"Долгое выполнение действия '{GetType().Name}'. Длительность={stopwatch.Elapsed}; Имя='{ToString()}'";
							ActionLogger.Info(message);
						}
					}
					catch
					{
						OnFailed(new ActionEventArgs(this));
						_actions.Clear();
						throw;
					}
				}
				session?.Commit();
			}
			OnCompleted(new ActionEventArgs(this));
		}

		public IEnumerator<SetupAction> GetEnumerator()
		{
			return _actions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _actions.GetEnumerator();
		}
	}
}
