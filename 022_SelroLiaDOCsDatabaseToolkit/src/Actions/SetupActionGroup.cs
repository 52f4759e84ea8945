/*
 * Runs a queue of child actions in order. When a database is set, all children share one session,
 * and it commits and reopens after each child that succeeds. A child is removed only after it
 * completes, so running the group consumes its queue: a second Run starts no children. Weight is
 * the sum of the children's weights, and the group itself counts for 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class SetupActionGroup : SetupAction, IEnumerable<SetupAction>
	{
		private readonly bool _visible;
		private LinkedList<SetupAction> _actions = new LinkedList<SetupAction>();

		public SetupActionGroup( string name ) : base( name )
		{
		}

		public SetupActionGroup( string name, bool visible ) : base( name )
		{
			_visible = visible;
		}

		public void Add( SetupAction action )
		{
			_actions.AddLast( action );
			action.Parent = this;
		}

		public void AddFirst( SetupAction action )
		{
			_actions.AddFirst( action );
			action.Parent = this;
		}

		public override void Run()
		{
			OnRunning( new ActionEventArgs( this ) );

			using ( var session = Database != null ? new DatabaseSession( Database ) : null )
			{
				// If cancellation is requested, the loop stops and leaves the remaining children
				// queued. The work done so far is still committed, and Completed is still raised.
				while ( _actions.First != null )
				{
					if ( Token.IsCancellationRequested )
						break;

					try
					{
						_actions.First.Value.Run();
						_actions.RemoveFirst();

						session?.CommitAndOpen();
					}
					catch ( Exception )
					{
						OnFailed( new ActionEventArgs( this ) );
						// On failure the whole queue is cleared and the exception is rethrown
						// before Commit is reached. The current session is disposed without
						// committing the failed step.
						_actions.Clear();
						throw;
					}
				}

				session?.Commit();
			}

			OnCompleted( new ActionEventArgs( this ) );
		}

		public IEnumerator<SetupAction> GetEnumerator()
		{
			return _actions.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _actions.GetEnumerator();
		}

		public bool IsEmpty => _actions.Count == 0;

		public override int SelfWeight => 0;

		public override bool Visible => _visible;

		public override int Weight
		{
			get
			{
				var weight = 0;
				foreach ( var action in _actions )
				{
					weight += action.Weight;
				}

				return weight;
			}
		}
	}
}
