/*
 * Keeps a per-thread buffer of comments and writes user comments onto state process actions as
 * executor records. Add appends to the calling thread's list, CurrentComments copies it, and
 * Remove drops it. The buffer is one shared dictionary guarded by one lock, and an entry stays
 * until Remove runs on the same thread. Register runs inside ExecuteRequestQueue for the process
 * actions reference. It groups exit comments by user, finds or creates each user's executor and
 * adds one comment object per text. When empty comments are not skipped, it also creates bare
 * executors for users whose comments are all empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.ProcessActions.Executors;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events
{
	public static partial class EventsManager
	{
		public static class Comments
		{
			/// <summary>
			/// Guards _comments against concurrent use from the different event threads.
			/// </summary>
			private static readonly object _lockComments = new object();
			/// <summary>
			/// Keyed by the Thread object itself, so comments added on one thread are invisible to
			/// any other thread.
			/// </summary>
			private static readonly Dictionary<Thread, List<CommentInfo>> _comments = new Dictionary<Thread, List<CommentInfo>>();

			public static CommentInfo[] CurrentComments
			{
				// Returns a copy, or an empty array when the thread has no entry, so callers
				// cannot change the buffer.
				get { return Get( Thread.CurrentThread ); }
			}

			/// <summary>
			/// Adds a comment from the evretro to the current thread's buffer.
			/// </summary>
			public static void Add( string comment )
			{
				Add( CommentInfo.Make( User.EvreTro, comment, false ), Thread.CurrentThread );
			}

			private static void Add( IEnumerable<CommentInfo> comments, Thread thread )
			{
				// A null or empty input adds nothing and creates no entry for the thread.
				if( comments.IsNullOrEmpty() )
				{
					return;
				}

				lock( _lockComments )
				{
					List<CommentInfo> threadComments;
					if( _comments.TryGetValue( thread, out threadComments ) )
					{
						threadComments.AddRange( comments );
						return;
					}

					// The first add for a thread stores its own list copy, which later adds
					// extend.
					_comments.Add( thread, comments.ToList() );
				}
			}

			private static CommentInfo[] Get( Thread thread )
			{
				lock( _lockComments )
				{
					List<CommentInfo> threadComments;
					if( _comments.TryGetValue( thread, out threadComments ) )
					{
						return threadComments.ToArray();
					}

					return Array.Empty<CommentInfo>();
				}
			}

			internal static void Remove()
			{
				Remove( Thread.CurrentThread );
			}

			private static void Remove( Thread thread )
			{
				lock( _lockComments )
				{
					_comments.Remove( thread );
				}
			}

			internal static void Register( ExitStateContextData contextData, bool skipEmpty = true )
			{
				if( contextData == null )
				{
					return;
				}

				ProcessActionsReference reference = ProcessesReferencesStorage.Get<ProcessActionsReference>( contextData );
				// The process action lookup is passed as a delegate, so it only runs when there is
				// something to record.
				Register( () => reference.Find( contextData.ProcessActionGuid ) as StateProcessActionReferenceObject, contextData, skipEmpty );
			}

			internal static void Register( StateProcessActionReferenceObject action, ExitStateContextData data, bool skipEmpty = true )
			{
				Register( () => action, data, skipEmpty );
			}

			private static void Register( Func<StateProcessActionReferenceObject> getAction, ExitStateContextData data, bool skipEmpty = true )
			{
				// The whole registration runs as one queued action on the process actions
				// reference.
				ExecuteRequestQueue.ExecuteReferenceAction( data.Connection, ProcessActionsReference.ReferenceId, () =>
				{
					StateProcessActionReferenceObject action = null;
					KeyValuePair<User, string>[] userComments = data.GetUserComments( false );
					if( userComments.Length != 0 )
					{
						// The action is fetched only when at least one comment exists.
						action = getAction();
						Register( action, userComments );
					}

					if( !skipEmpty )
					{
						// Selects users whose every comment text is empty. For example, user A
						// with "" and "ok" is not selected, while user B with only "" is.
						Guid[] userGuids = data.Comments
							.GroupBy( c => c.UserGuid )
							.Where( c => c.All( ci => string.IsNullOrEmpty( ci.Text ) ) )
							.Select( c => c.Key )
							.ToArray();

						if( userGuids.Length != 0 )
						{
							if( action == null )
							{
								// Reuses the action fetched for the non-empty comments, if one was
								// already fetched.
								action = getAction();
							}

							RegisterNoComments( action, userGuids );
						}
					}
				} );
			}

			private static void Register( StateProcessActionReferenceObject processAction, IEnumerable<KeyValuePair<User, string>> comments )
			{
				if( processAction == null || !comments.Any() )
				{
					return;
				}

				// Collects one text array per user; (A,"x"), (A,"y"), (B,"z") becomes A:[x,y] and
				// B:[z].
				Dictionary<User, string[]> commentsDic = new Dictionary<User, string[]>();
				foreach( var c in comments
					.GroupBy( o => o.Key )
					.Select( o => new { o.Key, Value = o.Select( v => v.Value ).ToArray() } ) )
				{
					commentsDic.Add( c.Key, c.Value );
				}

				// ModifyActual takes the action by ref; the lambda then works on the processAction
				// variable this call may have replaced.
				ReferenceObjectExtensions.ModifyActual( ref processAction, pa =>
				{
					ExecutorReferenceObject[] executors = processAction.Executors;
					foreach( User user in commentsDic.Keys )
					{
						// Matches executors by StorageUser, so a user gets at most the executor
						// found first.
						ExecutorReferenceObject executor = executors.FirstOrDefault( e => e.StorageUser == user );
						if( executor == null )
						{
							CreateExecutor( processAction, user, commentsDic[user] );
						}
						else
						{
							UpdateExecutor( executor, commentsDic[user] );
						}
					}
				}, true );
			}

			/// <summary>
			/// Gives a user with only empty comments an executor record with no comments, and
			/// leaves users who already have an executor unchanged.
			/// </summary>
			private static void RegisterNoComments( StateProcessActionReferenceObject processAction, Guid[] userGuids )
			{
				if( processAction == null || userGuids.Length == 0 )
				{
					return;
				}

				foreach( User user in ProcessNativeManager.FindUsers( processAction.Reference.Connection, userGuids ) )
				{
					ExecutorReferenceObject executor = processAction.Executors.FirstOrDefault( e => e.StorageUser == user );
					if( executor == null )
					{
						ReferenceObjectExtensions.ModifyActual( ref processAction, pa =>
						{
							ExecutorsReference executorsReference = (ExecutorsReference)processAction.ExecutorsLink.LinkReference;
							ExecutorType executorType = executorsReference.Classes.Find( ExecutorTypes.Keys.ExecutorType );
							try
							{
								executor = executorsReference.CreateReferenceObject( executorType );
								executor.TryEndChanges( e =>
								{
									executor.StorageUser = user;
								} );
							}
							finally
							{
								// The process action's changes are ended in finally, even when
								// creating the executor fails.
								processAction.EndChanges();
							}
						}, true );
					}
				}
			}

			private static void CreateComment( ExecutorReferenceObject executor, string text )
			{
				// Comment objects are created through the executor's comments link, so each text
				// becomes a child of that executor.
				CommentsReference commentsReference = (CommentsReference)executor.CommentsLink.LinkReference;
				CommentType commentType = commentsReference.Classes.Find( CommentTypes.Keys.CommentType );
				CommentReferenceObject commentRO = commentsReference.CreateReferenceObject( commentType );
				commentRO.TryEndChanges( c =>
				{
					commentRO.Text.Value = text;
				} );
			}

			private static void CreateExecutor( StateProcessActionReferenceObject stateAction, User user, string[] comments )
			{
				ExecutorsReference executorsReference = (ExecutorsReference)stateAction.ExecutorsLink.LinkReference;
				ExecutorType executorType = executorsReference.Classes.Find( ExecutorTypes.Keys.ExecutorType );
				ExecutorReferenceObject executor = executorsReference.CreateReferenceObject( executorType );
				executor.TryEndChanges( e =>
				{
					executor.StorageUser = user;
					// A null comment array creates the executor without any comment children.
					if( comments != null )
					{
						foreach( string comment in comments )
						{
							CreateComment( executor, comment );
						}
					}
				} );
			}

			/// <summary>
			/// Appends new comment objects to an existing executor and keeps the ones it already
			/// has.
			/// </summary>
			private static void UpdateExecutor( ExecutorReferenceObject executorRO, string[] comments )
			{
				executorRO.Modify( r =>
				{
					foreach( string comment in comments )
					{
						CreateComment( executorRO, comment );
					}
				}, true, false, false );
			}
		}
	}
}
