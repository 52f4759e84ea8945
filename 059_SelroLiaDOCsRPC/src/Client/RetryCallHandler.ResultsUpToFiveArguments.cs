/*
 * Adds retrying around each call-dispatch overload of CallHandler. The overloads cover one to five
 * arguments, plus a context-only asynchronous Message overload, in plain, ValueTask and
 * Message-returning forms. Each override looks up a settings object once through
 * RequestHandler.GetSettings and then loops. Each pass calls the base implementation, and when
 * that throws, it asks the settings whether to try again: synchronous paths use Handle and
 * asynchronous ones use HandleAsync. With no settings, or when they decline, the exception goes to
 * Provider.OnError and the caller gets a default value instead of the exception. The loop keeps no
 * attempt count of its own.
 */
using System;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
	public partial class RetryCallHandler : CallHandler
	{
		/// <summary>
		/// This is the only overload whose delegate takes nothing but the context. Settings are
		/// resolved once, before the first attempt, so every retry of this call reuses the same
		/// object, and any limit or pause between attempts can only come from its HandleAsync.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<TResult>( Func<ClientCallContext, ValueTask<Message<TResult>>> request, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					// Returning from inside the try ends the loop at the first attempt that
					// completes. Awaiting here, rather than handing back the ValueTask, is what
					// lets a fault of the asynchronous request land in the catch below.
					// ConfigureAwait(false) keeps the continuation off any captured
					// synchronization context.
					return await base.HandleMessageAsync<TResult>( request, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					// Null settings mean no retry at all: the short-circuit skips HandleAsync, and
					// the first exception is final. Otherwise true loops back for another attempt
					// and false gives up. Example: if the request throws twice and HandleAsync
					// answers true and then false, the request runs twice and OnError sees the
					// second exception.
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						// The exception is passed to Provider.OnError and not rethrown, so the
						// caller sees no exception from this call unless OnError itself throws.
						Provider.OnError( e, context );
						break;
					}
				}
			}
			// This is reached only through the break above. For the reference type
			// Message<TResult> this default is null, the same value the synchronous HandleMessage
			// overloads return explicitly.
			return default( Message<TResult> );
		}

		/// <summary>
		/// On this synchronous path the retry decision comes from settings.Handle, and the calling
		/// thread runs every attempt in turn. The delegate does not receive the context, but the
		/// context is still passed to the base call and to OnError.
		/// </summary>
		public override TResult Handle<T1, TResult>( Func<T1, TResult> request, T1 param1, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.Handle<T1, TResult>( request, param1, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			// When the call gives up, the caller receives default(TResult). For a value type such
			// as int that is 0, which looks the same as a real zero result.
			return default( TResult );
		}

		/// <summary>
		/// This overload is the same loop as the one before, except that its request delegate is
		/// typed to also take the ClientCallContext.
		/// </summary>
		public override TResult Handle<T1, TResult>( Func<T1, ClientCallContext, TResult> request, T1 param1, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.Handle<T1, TResult>( request, param1, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		/// <summary>
		/// In this asynchronous counterpart of the one-argument Handle, a faulted ValueTask from
		/// the base surfaces as an exception at the await. It is then decided by HandleAsync, which
		/// is awaited inside the catch block.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, TResult>( Func<T1, ValueTask<TResult>> request, T1 param1, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleAsync<T1, TResult>( request, param1, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		/// <summary>
		/// Each retry invokes the base again with the same param1 value, so the argument must
		/// tolerate being used for more than one attempt.
		/// </summary>
		public override async ValueTask<TResult> HandleAsync<T1, TResult>( Func<T1, ClientCallContext, ValueTask<TResult>> request, T1 param1, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleAsync<T1, TResult>( request, param1, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		/// <summary>
		/// In the Message-returning synchronous form, giving up returns null explicitly. Every
		/// HandleMessage and HandleMessageAsync delegate in this file takes the context; unlike
		/// Handle and HandleAsync, none omits it.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, TResult>( Func<T1, ClientCallContext, Message<TResult>> request, T1 param1, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.HandleMessage<T1,TResult>( request, param1, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Both the base call and the retry decision are awaited without resuming on the captured
		/// context, so later attempts need not run on the caller's original context.
		/// </summary>
		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, TResult>( Func<T1, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleMessageAsync<T1, TResult>( request, param1, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( Message<TResult> );
		}

		/// <summary>
		/// Example for this two-argument synchronous form: the base throws once, settings.Handle
		/// returns true, and the second call succeeds. That second result is returned, and OnError
		/// is never called.
		/// </summary>
		public override TResult Handle<T1, T2, TResult>( Func<T1, T2, TResult> request, T1 param1, T2 param2, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.Handle<T1, T2, TResult>( request, param1, param2, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		/// <summary>
		/// Because the catch takes Exception, an OperationCanceledException from the request is
		/// also offered to settings.Handle. If the settings decline, it is reported through OnError
		/// and turned into a default result like any other failure.
		/// </summary>
		public override TResult Handle<T1, T2, TResult>( Func<T1, T2, ClientCallContext, TResult> request, T1 param1, T2 param2, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.Handle<T1, T2, TResult>( request, param1, param2, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override async ValueTask<TResult> HandleAsync<T1, T2, TResult>( Func<T1, T2, ValueTask<TResult>> request, T1 param1, T2 param2, ClientCallContext context )
		{
			// An exception thrown by GetSettings happens before the try block. It is therefore
			// neither retried nor sent to OnError, and it reaches the caller directly.
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleAsync<T1, T2, TResult>( request, param1, param2, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override async ValueTask<TResult> HandleAsync<T1, T2, TResult>( Func<T1, T2, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleAsync<T1, T2, TResult>( request, param1, param2, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					// If settings.HandleAsync itself throws, that exception escapes from the catch
					// block. No further attempt is made, and Provider.OnError is not called for
					// the original failure.
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override Message<TResult> HandleMessage<T1, T2, TResult>( Func<T1, T2, ClientCallContext, Message<TResult>> request,
			T1 param1, T2 param2, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.HandleMessage<T1, T2, TResult>( request, param1, param2, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						// Only the exception from the last failed attempt reaches
						// Provider.OnError; earlier ones are seen by settings.Handle alone.
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return null;
		}

		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, TResult>(
			Func<T1, T2, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			// The loop has no exit of its own besides success and a declined retry. A request that
			// always fails therefore keeps running for as long as settings.HandleAsync keeps
			// returning true.
			while ( true )
			{
				try
				{
					return await base.HandleMessageAsync<T1, T2, TResult>( request, param1, param2, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( Message<TResult> );
		}

		/// <summary>
		/// The same three argument values go to each attempt. If the request changes the state of
		/// an argument it was given, the retry receives the changed object.
		/// </summary>
		public override TResult Handle<T1, T2, T3, TResult>( Func<T1, T2, T3, TResult> request, T1 param1, T2 param2, T3 param3, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.Handle<T1, T2, T3, TResult>( request, param1, param2, param3, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override TResult Handle<T1, T2, T3, TResult>(
			Func<T1, T2, T3, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					// The call binds to CallHandler's implementation rather than back into this
					// override, so each retry repeats the full base handling and not only the
					// delegate.
					return base.Handle<T1, T2, T3, TResult>( request, param1, param2, param3, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, TResult>( Func<T1, T2, T3, ValueTask<TResult>> request,
			T1 param1, T2 param2, T3 param3, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					// Each attempt is awaited to completion before the retry decision is made, so
					// attempts of one call never overlap.
					return await base.HandleAsync<T1, T2, T3, TResult>( request, param1, param2, param3, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, TResult>(
			Func<T1, T2, T3, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleAsync<T1, T2, T3, TResult>( request, param1, param2, param3, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					// The awaited retry decision is used as a plain bool: true returns to the try
					// for a new attempt, and false falls into the OnError branch.
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override Message<TResult> HandleMessage<T1, T2, T3, TResult>( Func<T1, T2, T3, ClientCallContext, Message<TResult>> request,
			T1 param1, T2 param2, T3 param3, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.HandleMessage<T1, T2, T3, TResult>( request, param1, param2, param3, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			// Null is returned only after OnError has run, so a caller can tell a call that was
			// given up from a successful one by checking for null.
			return null;
		}

		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, TResult>(
			Func<T1, T2, T3, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context )
		{
			// The settings lookup gets both this handler and the current context, and its result
			// is the only input to the retry decision for this call.
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleMessageAsync<T1, T2, T3, TResult>( request, param1, param2, param3, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( Message<TResult> );
		}

		/// <summary>
		/// Example for four arguments: with settings.Handle returning true, true and then false for
		/// three successive failures, the request is attempted three times. OnError gets the third
		/// exception, and the caller gets default(TResult).
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, TResult>( Func<T1, T2, T3, T4, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.Handle<T1, T2, T3, T4, TResult>( request, param1, param2, param3, param4, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		/// <summary>
		/// The same context instance is passed to every attempt and to OnError, so anything an
		/// attempt stores on it is still there for the next attempt and for error reporting.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, TResult>( Func<T1, T2, T3, T4, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.Handle<T1, T2, T3, T4, TResult>( request, param1, param2, param3, param4, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, TResult>( Func<T1, T2, T3, T4, ValueTask<TResult>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					// The explicit type arguments make the call pick the base overload with the
					// same arity and delegate shape as this override.
					return await base.HandleAsync<T1, T2, T3, T4, TResult>( request, param1, param2, param3, param4, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, TResult>(
			Func<T1, T2, T3, T4, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleAsync<T1, T2, T3, T4, TResult>( request, param1, param2, param3, param4, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		/// <summary>
		/// This Message form decides retries with the synchronous Handle, matching its non-Task
		/// return type, and on giving up it returns null rather than default.
		/// </summary>
		public override Message<TResult> HandleMessage<T1, T2, T3, T4, TResult>( Func<T1, T2, T3, T4, ClientCallContext, Message<TResult>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.HandleMessage<T1, T2, T3, T4, TResult>( request, param1, param2, param3, param4, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return null;
		}

		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, TResult>(
			Func<T1, T2, T3, T4, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleMessageAsync<T1, T2, T3, T4, TResult>( request, param1, param2, param3, param4, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( Message<TResult> );
		}

		/// <summary>
		/// Five arguments is the largest arity in this file. Its four forms repeat the same loop as
		/// the smaller ones, with only the delegate shape and the argument list changed.
		/// </summary>
		public override TResult Handle<T1, T2, T3, T4, T5, TResult>( Func<T1, T2, T3, T4, T5, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.Handle<T1, T2, T3, T4, T5, TResult>( request, param1, param2, param3, param4, param5, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override TResult Handle<T1, T2, T3, T4, T5, TResult>( Func<T1, T2, T3, T4, T5, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					// Success is the only way out of this try that returns a value. Every failure
					// either loops back or goes to OnError followed by default(TResult).
					return base.Handle<T1, T2, T3, T4, T5, TResult>( request, param1, param2, param3, param4, param5, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, TResult>( Func<T1, T2, T3, T4, T5, ValueTask<TResult>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleAsync<T1, T2, T3, T4, T5, TResult>( request, param1, param2, param3, param4, param5, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override async ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, TResult>(
			Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					// Once HandleAsync has declined, OnError is called synchronously, before the
					// default result is returned.
					return await base.HandleAsync<T1, T2, T3, T4, T5, TResult>( request, param1, param2, param3, param4, param5, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			return default( TResult );
		}

		public override Message<TResult> HandleMessage<T1, T2, T3, T4, T5, TResult>( Func<T1, T2, T3, T4, T5, ClientCallContext, Message<TResult>> request,
			T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return base.HandleMessage<T1, T2, T3, T4, T5, TResult>( request, param1, param2, param3, param4, param5, context );
				}
				catch ( Exception e )
				{
					if ( settings == null || !settings.Handle( e ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			// As in the other HandleMessage overloads, a caller that gets null here can learn why
			// only through what Provider.OnError recorded.
			return null;
		}

		public override async ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, TResult>(
			Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context )
		{
			var settings = RequestHandler.GetSettings( this, context );
			while ( true )
			{
				try
				{
					return await base.HandleMessageAsync<T1, T2, T3, T4, T5, TResult>( request, param1, param2, param3, param4, param5, context ).ConfigureAwait( false );
				}
				catch ( Exception e )
				{
					if ( settings == null || !await settings.HandleAsync( e ).ConfigureAwait( false ) )
					{
						Provider.OnError( e, context );
						break;
					}
				}
			}
			// In this last overload, a declined retry also yields default, which for
			// Message<TResult> is null, after OnError has been called.
			return default( Message<TResult> );
		}
	}
}
