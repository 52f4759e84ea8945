/*
 * Collects GUIDs per key and cancels them in batches on a background task. AddAction merges GUIDs
 * into the key's set and starts a worker when none is recorded. The worker waits the delay, then
 * drains keys one at a time, splitting each set into packets passed to the abstract CancelTasks. A
 * failing packet is logged and put back under its key, so the same drain loop retries it. The
 * worker clears _runnedTask when it ends, so a later AddAction starts a new one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	internal abstract class CancelTasksQueue<TKey>
	{
		#region Поля закрытые

		private readonly ConcurrentDictionary<TKey, HashSet<Guid>> _actionGuids = new ConcurrentDictionary<TKey, HashSet<Guid>>();
		private readonly int _delay;
		private readonly int _packetSize;

		private Task _runnedTask;

		#endregion

		#region Конструктор

		/// <summary>
		/// Both values are floored: a delay under 10 ms becomes 10 and a packet size under 100
		/// becomes 100, e.g. (5, 50) gives 10 and 100.
		/// </summary>
		public CancelTasksQueue( int delay = 10, int packetSize = 100 )
		{
			_delay = Math.Max( delay, 10 );
			_packetSize = Math.Max( packetSize, 100 );
		}

		#endregion

		#region Методы открытые

		public void AddAction( TKey key, Guid guid )
		{
			AddActionAndRun( key, l => l.Add( guid ) );
		}

		public void AddAction( TKey key, IEnumerable<Guid> guids )
		{
			AddActionAndRun( key, l => l.AddRange( guids ) );
		}

		#endregion

		#region Методы закрытые

		private void AddActionAndRun( TKey key, Action<HashSet<Guid>> addGuids )
		{
			AddActionInQueue( key, addGuids );

			if ( _runnedTask == null )
				_runnedTask = Task.Factory.StartNew( Run );
		}

		private void AddActionInQueue( TKey key, Action<HashSet<Guid>> addGuids )
		{
			if ( _actionGuids.TryGetValue( key, out var list ) )
			{
				addGuids( list );
				return;
			}

			list = new HashSet<Guid>();
			addGuids( list );
			_actionGuids.TryAdd( key, list );
		}

		/// <summary>
		/// Exceptions are handled inside because an async void method returns no task for callers
		/// to observe; cancellation is swallowed, other errors are logged.
		/// </summary>
		private async void Run()
		{
			try
			{
				await Invoke().ConfigureAwait( false );
			}
			catch ( OperationCanceledException )
			{
			}
			catch ( Exception e )
			{
				Dispatching.WorkflowDispatcherLog.Write( e, GetType().Name, true );
			}
			finally
			{
				_runnedTask = null;
			}
		}

		private async Task Invoke()
		{
			// Waiting first lets GUIDs added within the delay join the same drain.
			await Task.Delay( _delay ).ConfigureAwait( false );

			while ( !_actionGuids.IsEmpty )
			{
				var key = _actionGuids.Keys.First();
				if ( _actionGuids.TryRemove( key, out var guids ) )
				{
					foreach ( var packet in guids.SplitBySegments( _packetSize ) )
					{
						try
						{
							CancelTasks( key, packet );
						}
						catch ( Exception ex )
						{
							Dispatching.WorkflowDispatcherLog.Write( ex, $"CancelTasks on {GetType().Name}: {key}", true );

							// The failed packet returns to the queue under its key, and since the
							// loop runs until the dictionary is empty it is tried again in this
							// run.
							AddActionInQueue( key, list =>
							{
								list.AddRange( packet );
							} );
						}
					}
				}
			}
		}

		#endregion

		#region Методы защищенные

		protected abstract void CancelTasks( TKey key, IReadOnlyList<Guid> guidsPacket );

		#endregion
	}
}
