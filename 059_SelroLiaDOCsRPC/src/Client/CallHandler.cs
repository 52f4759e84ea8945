/*
 * Passes each client call to its request delegate through one overridable method per call shape,
 * so a derived handler can wrap the call without changing how callers invoke it. The caller
 * supplies the delegate, its arguments and a ClientCallContext. The base method runs the delegate
 * synchronously on the calling thread and returns whatever the delegate returns, without awaiting,
 * catching or inspecting it. The context reaches the delegate only when the delegate's last
 * parameter is ClientCallContext. Otherwise the base ignores it, though an override still receives
 * it. The base methods read and write no fields, so the shared Default instance holds no per-call
 * state.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
	/// <summary>
	/// Runs a client call. The base handler calls the request delegate once with the given
	/// arguments; RetryCallHandler and LoggingCallHandler override these methods to add retries and
	/// logging around that call. Generated clients pick the overload by delegate shape (see
	/// CallHandlerExtensions), so each name has one overload per arity whose delegate takes the
	/// context last.
	/// </summary>
	public class CallHandler
	{
		/// <summary>
		/// The shared handler without retries or logging.
		/// </summary>
		public static CallHandler Default { get; } = new CallHandler();

		/// <summary>
		/// For five arguments and a ValueTask delegate that does not take the context, the context
		/// is still accepted, which keeps it as the final parameter of every overload. The base
		/// never reads it here, but an override of this method still receives it.
		/// </summary>
		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// The ValueTask is handed back without being awaited, so this frame builds no async
			// state machine. If the delegate throws before it produces its ValueTask, the
			// exception leaves this call directly instead of being stored in the returned value.
			return request(param1, param2, param3, param4, param5);
		}

		/// <summary>
		/// Context-taking twin of the previous overload. C# chooses between the two by the
		/// delegate's parameter list: a delegate whose sixth parameter is ClientCallContext binds
		/// here, and one with five parameters binds to the overload above.
		/// </summary>
		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// The caller owns the returned ValueTask and should consume it exactly once, by
			// awaiting it or calling AsTask. A ValueTask is not meant to be awaited twice.
			return request(param1, param2, param3, param4, param5, context);
		}

		/// <summary>
		/// The Stream produced by the delegate is returned as is. The base neither reads, wraps,
		/// buffers nor disposes it, so closing it is the job of the code that called HandleStream.
		/// </summary>
		public virtual Stream HandleStream<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// Because this call is synchronous, it blocks the calling thread for as long as the
			// delegate takes to produce the stream. Nothing here moves the work to another thread.
			return request(param1, param2, param3, param4, param5, context);
		}

		/// <summary>
		/// In this class, every stream-returning overload, synchronous or asynchronous, is declared
		/// with a delegate that takes ClientCallContext last. A streaming call therefore always
		/// hands the context to its delegate.
		/// </summary>
		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// Once the returned ValueTask<Stream> completes, the stream inside has the same
			// ownership as in HandleStream: the code that awaited it disposes it.
			return request(param1, param2, param3, param4, param5, context);
		}

		/// <summary>
		/// Six-argument void call without the context. The base does no argument checks. A null
		/// request makes the invocation throw NullReferenceException, and this overload ignores a
		/// null context like any other.
		/// </summary>
		public virtual void Handle<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// An exception from the delegate reaches the caller unchanged, because the base puts
			// no try, catch or finally block around the invocation.
			request(param1, param2, param3, param4, param5, param6);
		}

		/// <summary>
		/// Value-type arguments are copied into this method and copied again into the delegate.
		/// Changes the delegate makes to a struct parameter therefore never reach the caller's
		/// variables.
		/// </summary>
		public virtual void Handle<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			request(param1, param2, param3, param4, param5, param6, context);
		}

		/// <summary>
		/// In this class, Task-returning overloads take only delegates without the context. An
		/// asynchronous void call that needs the context must return ValueTask and use the
		/// context-taking HandleAsync overload.
		/// </summary>
		public virtual Task HandleAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// The Task is returned rather than awaited, so its status, exception and completion
			// are exactly those of the delegate's Task. No extra continuation is scheduled.
			return request(param1, param2, param3, param4, param5, param6);
		}

		/// <summary>
		/// Same argument list as the Task overload above. The delegate's declared return type
		/// decides which one binds: a Func typed to return ValueTask lands here, and one typed to
		/// return Task lands above.
		/// </summary>
		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6);
		}

		/// <summary>
		/// Overriding one overload changes only that shape. An override of this method leaves the
		/// Task overload and the context-free ValueTask overload of the same arity running the base
		/// behaviour.
		/// </summary>
		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// Worked call: HandleAsync(op, a, b, c, d, e, f, ctx) runs op(a, b, c, d, e, f, ctx)
			// once and returns its ValueTask. Calling HandleAsync again runs op again, since the
			// base caches nothing.
			return request(param1, param2, param3, param4, param5, param6, context);
		}

		/// <summary>
		/// The delegate gets the six values followed by the context, in the order declared here.
		/// The base never reorders, converts or substitutes defaults for any of them.
		/// </summary>
		public virtual Stream HandleStream<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, context);
		}

		/// <summary>
		/// Asynchronous stream form for six arguments. The ValueTask&lt;Stream&gt; is returned
		/// unawaited, so completion, faulting and cancellation all come straight from the delegate.
		/// </summary>
		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, context);
		}

		/// <summary>
		/// For seven arguments the overloads cover the same seven shapes as for six: Action, Action
		/// with context, Task, ValueTask, ValueTask with context, Stream and
		/// ValueTask&lt;Stream&gt;.
		/// </summary>
		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7>(Action<T1, T2, T3, T4, T5, T6, T7> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// The context is accepted but not forwarded, because this Action has no parameter for
			// it. An override of this context-free shape still receives it.
			request(param1, param2, param3, param4, param5, param6, param7);
		}

		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7>(Action<T1, T2, T3, T4, T5, T6, T7, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// Here the context is forwarded as the eighth delegate argument, after the seven
			// values, so the delegate sees the context the caller passed.
			request(param1, param2, param3, param4, param5, param6, param7, context);
		}

		/// <summary>
		/// A null Task returned by the delegate is passed back unchanged, as with the other Task
		/// overloads. Awaiting it then fails in the caller, not here.
		/// </summary>
		public virtual Task HandleAsync<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// Seven values, no context, ValueTask result. This is the plain forwarding case: one
			// invocation, with the returned value untouched.
			return request(param1, param2, param3, param4, param5, param6, param7);
		}

		/// <summary>
		/// Example for seven arguments: a delegate (a, b, c, d, e, f, g, ctx) =&gt; … receives as
		/// ctx the context that the caller passed as the last argument of HandleAsync.
		/// </summary>
		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, context);
		}

		/// <summary>
		/// Stream shape for seven arguments. As with every HandleStream overload here, the base
		/// does not touch the returned stream.
		/// </summary>
		public virtual Stream HandleStream<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, context);
		}

		/// <summary>
		/// Eight-argument group, with the same seven shapes as for six and seven arguments.
		/// </summary>
		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8>(Action<T1, T2, T3, T4, T5, T6, T7, T8> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			// A delegate that returns normally gives this overload no result. An override can only
			// observe whether the call succeeded or threw.
			request(param1, param2, param3, param4, param5, param6, param7, param8);
		}

		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8>(Action<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			request(param1, param2, param3, param4, param5, param6, param7, param8, context);
		}

		public virtual Task HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			// The delegate's Task is returned directly, so a Task that has already faulted or been
			// cancelled comes back in that state.
			return request(param1, param2, param3, param4, param5, param6, param7, param8);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8);
		}

		/// <summary>
		/// Eight values plus the context make nine delegate parameters. Func accepts up to sixteen
		/// inputs, which leaves room for the twelve-argument overloads further down.
		/// </summary>
		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, context);
		}

		public virtual Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			// Synchronous stream for eight arguments. The caller must dispose the stream once it
			// is done reading.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, context);
		}

		/// <summary>
		/// Nine-argument group. It holds the void, Task and ValueTask shapes, with and without the
		/// context.
		/// </summary>
		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			request(param1, param2, param3, param4, param5, param6, param7, param8, param9);
		}

		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// The context goes into the tenth position of the delegate, after all nine values.
			request(param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
		}

		public virtual Task HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// No wrapping happens here, so any continuation the caller adds runs against the
			// delegate's own Task.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// Nine values and the context forwarded in order. The ValueTask comes back without
			// this frame awaiting it.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
		}

		/// <summary>
		/// The delegate receives nothing but the context and yields a
		/// ValueTask&lt;Message&lt;TResult&gt;&gt;, which is returned untouched.
		/// </summary>
		public virtual ValueTask<Message<TResult>> HandleMessageAsync<TResult>(Func<ClientCallContext, ValueTask<Message<TResult>>> request, ClientCallContext context)
		{
			return request(context);
		}

		/// <summary>
		/// First of the result-returning groups. For one argument the shapes are Func, Func with
		/// context, ValueTask&lt;TResult&gt;, ValueTask&lt;TResult&gt; with context,
		/// Message&lt;TResult&gt; and ValueTask&lt;Message&lt;TResult&gt;&gt;. The groups for two
		/// through nine arguments repeat these six shapes.
		/// </summary>
		public virtual TResult Handle<T1, TResult>(Func<T1, TResult> request, T1 param1, ClientCallContext context)
		{
			// The value, including null or a default struct, is returned exactly as the delegate
			// produced it. The base adds no conversion or validation.
			return request(param1);
		}

		public virtual TResult Handle<T1, TResult>(Func<T1, ClientCallContext, TResult> request, T1 param1, ClientCallContext context)
		{
			// T1 is inferred from param1 and TResult from the delegate's return type, so callers
			// normally need no explicit type arguments.
			return request(param1, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, TResult>(Func<T1, ValueTask<TResult>> request, T1 param1, ClientCallContext context)
		{
			// The ValueTask<TResult> is not awaited here. A result that completed synchronously
			// inside the delegate reaches the caller without any allocation added by this frame.
			return request(param1);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, TResult>(Func<T1, ClientCallContext, ValueTask<TResult>> request, T1 param1, ClientCallContext context)
		{
			return request(param1, context);
		}

		/// <summary>
		/// Every Message overload in this class passes the context to the delegate. The
		/// Message&lt;TResult&gt; it returns comes back unchanged, and the base never looks inside
		/// it.
		/// </summary>
		public virtual Message<TResult> HandleMessage<T1, TResult>(Func<T1, ClientCallContext, Message<TResult>> request, T1 param1, ClientCallContext context)
		{
			return request(param1, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, TResult>(Func<T1, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, ClientCallContext context)
		{
			// Asynchronous message form for one argument: a single invocation whose
			// ValueTask<Message<TResult>> is passed straight through.
			return request(param1, context);
		}

		public virtual TResult Handle<T1, T2, TResult>(Func<T1, T2, TResult> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Two values forwarded without the context. Two calls with equal arguments still run
			// the delegate twice, because nothing is memoised.
			return request(param1, param2);
		}

		public virtual TResult Handle<T1, T2, TResult>(Func<T1, T2, ClientCallContext, TResult> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Worked call: Handle(f, 3, "x", ctx) with f typed Func<int, string,
			// ClientCallContext, bool> evaluates f(3, "x", ctx) and returns its bool.
			return request(param1, param2, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, TResult>(Func<T1, T2, ValueTask<TResult>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			return request(param1, param2);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, TResult>(Func<T1, T2, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Two values and the context. The result arrives once the delegate's ValueTask
			// completes, not when this method returns.
			return request(param1, param2, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, TResult>(Func<T1, T2, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			return request(param1, param2, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, TResult>(Func<T1, T2, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Message result for two arguments, asynchronous. Faults inside the delegate's
			// ValueTask surface when the caller awaits it.
			return request(param1, param2, context);
		}

		public virtual TResult Handle<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Three-argument result group. Forwarding is positional: param1, param2, param3.
			return request(param1, param2, param3);
		}

		public virtual TResult Handle<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// The context is appended as the fourth delegate argument, behind the three values.
			return request(param1, param2, param3, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Three values, asynchronous result, no context. An override that calls base here gets
			// exactly one invocation of the delegate.
			return request(param1, param2, param3);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			return request(param1, param2, param3, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Synchronous Message for three arguments. The call blocks until the delegate returns
			// its message.
			return request(param1, param2, param3, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, TResult>(Func<T1, T2, T3, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			return request(param1, param2, param3, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// Four-argument result group, with the same six shapes as the one-argument group.
			return request(param1, param2, param3, param4);
		}

		public virtual TResult Handle<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// Four values, then the context, in the delegate's fifth position.
			return request(param1, param2, param3, param4, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			return request(param1, param2, param3, param4);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// The ValueTask<TResult> from a four-argument, context-taking delegate is forwarded
			// untouched.
			return request(param1, param2, param3, param4, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// Message for four arguments. The base returns the delegate's message object itself,
			// not a copy made here.
			return request(param1, param2, param3, param4, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, TResult>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// Five-argument result group. The result is the delegate's return value, unchanged.
			return request(param1, param2, param3, param4, param5);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// Five values, then the context. Reading the arguments in order gives the delegate its
			// parameter order.
			return request(param1, param2, param3, param4, param5, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// Asynchronous result for five values with the context. Exceptions thrown
			// synchronously by the delegate propagate from this call.
			return request(param1, param2, param3, param4, param5, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// Message for five arguments, returned as the delegate produced it.
			return request(param1, param2, param3, param4, param5, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, TResult>(Func<T1, T2, T3, T4, T5, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// Six-argument result group, with the same six shapes as the smaller groups.
			return request(param1, param2, param3, param4, param5, param6);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// Six values followed by the context in the seventh delegate position.
			return request(param1, param2, param3, param4, param5, param6, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// The ValueTask<TResult> comes back unawaited. The caller must consume it exactly
			// once.
			return request(param1, param2, param3, param4, param5, param6, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			// Six-argument Message form. The base adds no logging, timing or retry around the
			// call.
			return request(param1, param2, param3, param4, param5, param6, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, TResult>(Func<T1, T2, T3, T4, T5, T6, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// Seven-argument result group.
			return request(param1, param2, param3, param4, param5, param6, param7);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// The context is the eighth delegate argument here.
			return request(param1, param2, param3, param4, param5, param6, param7, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// Seven values and the context forwarded in order. The ValueTask<TResult> is returned
			// directly.
			return request(param1, param2, param3, param4, param5, param6, param7, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, ClientCallContext context)
		{
			// Asynchronous Message for seven arguments. The base never reads the result.
			return request(param1, param2, param3, param4, param5, param6, param7, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			// Eight-argument result group, again six shapes.
			return request(param1, param2, param3, param4, param5, param6, param7, param8);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			// Eight values and the context make nine delegate inputs, passed in declaration order.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			// ValueTask result for eight values with the context. The caller owns the awaiting.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			// Message for eight arguments, forwarded as is.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// Nine-argument result group, the last to carry all six result shapes.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// The context occupies the tenth delegate position.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// Nine values and the context. A synchronous throw from the delegate escapes this
			// method directly.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// Asynchronous Message for nine arguments. The ValueTask is passed through unawaited.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Ten values, no context, with a synchronous result returned as the delegate gave it.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Ten values followed by the context, eleven delegate inputs in all.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
		}

		/// <summary>
		/// Zero-argument void call. Even here the context is the final parameter, as in every
		/// overload of this class.
		/// </summary>
		public virtual void Handle(Action request, ClientCallContext context)
		{
			// The delegate is invoked with no arguments. A null request throws
			// NullReferenceException at this point, before anything else happens.
			request();
		}

		public virtual void Handle(Action<ClientCallContext> request, ClientCallContext context)
		{
			// The only value the delegate receives is the context.
			request(context);
		}

		/// <summary>
		/// For zero arguments both Task and ValueTask forms exist. When a method group could fit
		/// either, its return type picks the overload.
		/// </summary>
		public virtual Task HandleAsync(Func<Task> request, ClientCallContext context)
		{
			return request();
		}

		public virtual ValueTask HandleAsync(Func<ValueTask> request, ClientCallContext context)
		{
			return request();
		}

		public virtual ValueTask HandleAsync(Func<ClientCallContext, ValueTask> request, ClientCallContext context)
		{
			// Context-only asynchronous void call. The ValueTask comes back unawaited.
			return request(context);
		}

		public virtual Stream HandleStream(Func<ClientCallContext, Stream> request, ClientCallContext context)
		{
			// Stream produced from the context alone. Disposal is left to the caller.
			return request(context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync(Func<ClientCallContext, ValueTask<Stream>> request, ClientCallContext context)
		{
			return request(context);
		}

		/// <summary>
		/// One-argument group, with the seven shapes that the two-, three- and four-argument groups
		/// also have: void, void with context, Task, ValueTask, ValueTask with context, Stream and
		/// ValueTask&lt;Stream&gt;.
		/// </summary>
		public virtual void Handle<T1>(Action<T1> request, T1 param1, ClientCallContext context)
		{
			request(param1);
		}

		/// <summary>
		/// Action&lt;T1, ClientCallContext&gt; and Func&lt;T1, TResult&gt; both have two type
		/// arguments, but C# tells them apart by the void return, so the two overloads do not
		/// compete.
		/// </summary>
		public virtual void Handle<T1>(Action<T1, ClientCallContext> request, T1 param1, ClientCallContext context)
		{
			request(param1, context);
		}

		public virtual Task HandleAsync<T1>(Func<T1, Task> request, T1 param1, ClientCallContext context)
		{
			return request(param1);
		}

		public virtual ValueTask HandleAsync<T1>(Func<T1, ValueTask> request, T1 param1, ClientCallContext context)
		{
			// One value, ValueTask, no context. The context parameter is ignored.
			return request(param1);
		}

		public virtual ValueTask HandleAsync<T1>(Func<T1, ClientCallContext, ValueTask> request, T1 param1, ClientCallContext context)
		{
			return request(param1, context);
		}

		public virtual Stream HandleStream<T1>(Func<T1, ClientCallContext, Stream> request, T1 param1, ClientCallContext context)
		{
			// Stream from one value and the context. The returned stream belongs to the caller.
			return request(param1, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1>(Func<T1, ClientCallContext, ValueTask<Stream>> request, T1 param1, ClientCallContext context)
		{
			return request(param1, context);
		}

		public virtual void Handle<T1, T2>(Action<T1, T2> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Two values, no result. Any exception passes through untouched.
			request(param1, param2);
		}

		public virtual void Handle<T1, T2>(Action<T1, T2, ClientCallContext> request, T1 param1, T2 param2, ClientCallContext context)
		{
			request(param1, param2, context);
		}

		public virtual Task HandleAsync<T1, T2>(Func<T1, T2, Task> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Two values, with the delegate's Task returned as is.
			return request(param1, param2);
		}

		public virtual ValueTask HandleAsync<T1, T2>(Func<T1, T2, ValueTask> request, T1 param1, T2 param2, ClientCallContext context)
		{
			return request(param1, param2);
		}

		public virtual ValueTask HandleAsync<T1, T2>(Func<T1, T2, ClientCallContext, ValueTask> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Two values plus the context for a ValueTask call.
			return request(param1, param2, context);
		}

		public virtual Stream HandleStream<T1, T2>(Func<T1, T2, ClientCallContext, Stream> request, T1 param1, T2 param2, ClientCallContext context)
		{
			return request(param1, param2, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2>(Func<T1, T2, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, ClientCallContext context)
		{
			// Asynchronous stream for two values. The stream is neither read nor disposed here.
			return request(param1, param2, context);
		}

		public virtual void Handle<T1, T2, T3>(Action<T1, T2, T3> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Three-argument void group. The arguments are forwarded in declaration order.
			request(param1, param2, param3);
		}

		public virtual void Handle<T1, T2, T3>(Action<T1, T2, T3, ClientCallContext> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			request(param1, param2, param3, context);
		}

		public virtual Task HandleAsync<T1, T2, T3>(Func<T1, T2, T3, Task> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Three values with the delegate's own Task.
			return request(param1, param2, param3);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3>(Func<T1, T2, T3, ValueTask> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			return request(param1, param2, param3);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Three values followed by the context. The ValueTask comes back unawaited.
			return request(param1, param2, param3, context);
		}

		public virtual Stream HandleStream<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			return request(param1, param2, param3, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3>(Func<T1, T2, T3, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, ClientCallContext context)
		{
			// Asynchronous stream for three values and the context.
			return request(param1, param2, param3, context);
		}

		public virtual void Handle<T1, T2, T3, T4>(Action<T1, T2, T3, T4> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// Four-argument void group, forwarded positionally.
			request(param1, param2, param3, param4);
		}

		public virtual void Handle<T1, T2, T3, T4>(Action<T1, T2, T3, T4, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			request(param1, param2, param3, param4, context);
		}

		public virtual Task HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// Four values, with the Task returned without this frame awaiting it.
			return request(param1, param2, param3, param4);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			return request(param1, param2, param3, param4);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// Four values and the context for a ValueTask call.
			return request(param1, param2, param3, param4, context);
		}

		public virtual Stream HandleStream<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4>(Func<T1, T2, T3, T4, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, ClientCallContext context)
		{
			// Asynchronous stream for four values. The caller disposes the stream once the call
			// completes.
			return request(param1, param2, param3, param4, context);
		}

		/// <summary>
		/// Five-argument void and Task shapes. The ValueTask and stream shapes for five arguments
		/// are at the top of the class.
		/// </summary>
		public virtual void Handle<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			request(param1, param2, param3, param4, param5);
		}

		public virtual void Handle<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			request(param1, param2, param3, param4, param5, context);
		}

		public virtual Task HandleAsync<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, ClientCallContext context)
		{
			// Five values with the delegate's Task returned directly.
			return request(param1, param2, param3, param4, param5);
		}

		public virtual Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Ten values and the context produce a Stream. The base leaves it open for the caller.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Asynchronous stream for ten values and the context.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
		}

		/// <summary>
		/// Eleven-argument group, with the seven shapes that the one- to four-argument groups have.
		/// </summary>
		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11);
		}

		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// Eleven values, then the context as the twelfth delegate argument.
			request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
		}

		public virtual Task HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// Eleven values with the delegate's Task, unchanged.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// Eleven values and the context. The ValueTask is not awaited here.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
		}

		public virtual Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// Asynchronous stream for eleven values. The stream belongs to the awaiting code.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
		}

		/// <summary>
		/// Twelve-argument group, with the same seven shapes as the eleven-argument group.
		/// </summary>
		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12);
		}

		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			// Twelve values then the context, thirteen delegate inputs.
			request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
		}

		public virtual Task HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, Task> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			// Twelve values with the delegate's Task returned directly.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			// Twelve values and the context for a ValueTask call, forwarded once.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
		}

		public virtual Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			// Asynchronous stream for twelve values and the context. The base does not touch the
			// stream.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
		}

		/// <summary>
		/// For a lambda that yields a value, C# prefers this Func&lt;TResult&gt; overload over
		/// Handle(Action), because a conversion to a delegate with a return type beats one to a
		/// void delegate.
		/// </summary>
		public virtual TResult Handle<TResult>(Func<TResult> request, ClientCallContext context)
		{
			return request();
		}

		public virtual TResult Handle<TResult>(Func<ClientCallContext, TResult> request, ClientCallContext context)
		{
			// The result is computed from the context alone and returned unchanged, null included.
			return request(context);
		}

		public virtual ValueTask<TResult> HandleAsync<TResult>(Func<ValueTask<TResult>> request, ClientCallContext context)
		{
			// A parameterless asynchronous result. The ValueTask<TResult> is handed back
			// unawaited.
			return request();
		}

		public virtual ValueTask<TResult> HandleAsync<TResult>(Func<ClientCallContext, ValueTask<TResult>> request, ClientCallContext context)
		{
			return request(context);
		}

		public virtual Message<TResult> HandleMessage<TResult>(Func<ClientCallContext, Message<TResult>> request, ClientCallContext context)
		{
			// Message produced from the context alone, returned as the delegate built it.
			return request(context);
		}

		/// <summary>
		/// Twelve values plus the context make thirteen delegate parameters, the widest
		/// asynchronous Message shape in this class.
		/// </summary>
		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
		}

		// Arities the retry and logging handlers do not override: the call runs once, as is.

		public virtual void Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Action<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Ten values and the context for a void call. The delegate runs on the calling thread.
			request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// Eleven values and the context for a synchronous result, returned unchanged.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
		}

		public virtual TResult Handle<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, TResult> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			// Twelve values and the context. The delegate's result is the method's result.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
		}

		public virtual ValueTask HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, ValueTask> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Ten values and the context. The ValueTask is returned without being awaited.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Ten values and the context for an asynchronous result, passed through as is.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// Eleven values and the context. Exceptions thrown synchronously by the delegate
			// escape this call directly.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
		}

		public virtual ValueTask<TResult> HandleAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, ValueTask<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			// Twelve values and the context for an asynchronous result.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
		}

		public virtual Stream HandleStream<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, Stream> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// Nine values and the context produce a Stream that the caller must dispose.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
		}

		public virtual ValueTask<Stream> HandleStreamAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, ClientCallContext, ValueTask<Stream>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, ClientCallContext context)
		{
			// Asynchronous stream for nine values and the context.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Message for ten values and the context, returned as the delegate built it.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// Message for eleven values and the context.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
		}

		public virtual Message<TResult> HandleMessage<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, ClientCallContext, Message<TResult>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, T12 param12, ClientCallContext context)
		{
			// Message for twelve values and the context.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, param12, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, ClientCallContext context)
		{
			// Asynchronous Message for ten values and the context. The ValueTask comes back
			// unawaited.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, context);
		}

		public virtual ValueTask<Message<TResult>> HandleMessageAsync<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, TResult>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, ClientCallContext, ValueTask<Message<TResult>>> request, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, ClientCallContext context)
		{
			// Asynchronous Message for eleven values and the context, forwarded with one
			// invocation.
			return request(param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, context);
		}

	}
}
