/*
 * Observable wrapper around a task. It raises property changes and exposes status flags,
 * exceptions and an error message, and it supports cancellation and disposal. The generic form
 * adds a typed task and its result, and its Task hides the base Task property.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils
{
	public interface INotifyTaskCompletion : INotifyPropertyChanged, IDisposable
	{
		Task Task { get; }
		Task TaskCompleted { get; }
		TaskStatus Status { get; }
		bool IsCompleted { get; }
		bool IsNotCompleted { get; }
		bool IsSuccessfullyCompleted { get; }
		bool IsCanceled { get; }
		bool IsFaulted { get; }
		AggregateException Exception { get; }
		Exception InnerException { get; }
		string ErrorMessage{ get; }

		void Cancel(bool throwException);

		/// <summary>
		/// Looks up a named argument and returns it as T.
		/// </summary>
		T GetArgumentValue<T>(string argumentName);
	}

	public interface INotifyTaskCompletion<TResult> : INotifyTaskCompletion
	{
		Task<TResult> Task { get; }
		TResult Result { get; }
	}
}
