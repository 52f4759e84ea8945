/*
 * Gives surface parameters a list of weakly held observers, so UI objects can be told to refresh
 * without the parameter keeping them alive. Subscribe wraps each observer in an
 * ObserverWeakWrapper, stores it in _observers and returns an Unsubscriber that removes that same
 * wrapper on Dispose. UpdateUIObject walks a snapshot of the list and sends an
 * UpdateUIObjectNotify to each observer that is still alive. Wrappers whose target has been
 * collected remove themselves when read. Parameter macros are built over a
 * SurfaceParameterMacroContext that wraps this parameter.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;

using SelroLia.Model.Technology.Macros;
using SelroLia.Technology;

namespace SelroLia.Model.Technology.References
{
	public abstract class BaseTechnologicalSurfaceParameterNotify
	{
		protected BaseTechnologicalSurfaceParameterNotify()
		{
		}
	}

	public class UpdateUIObjectNotify : BaseTechnologicalSurfaceParameterNotify
	{
		public UpdateUIObjectNotify()
		{
		}
	}

	public abstract class BaseTechnologicalSurfaceParameter<TReference> : BaseMechanicalParameter<TReference>, IObservable<BaseTechnologicalSurfaceParameterNotify> where TReference : Reference
	{
		/// <summary>
		/// Dispose removes the wrapper from the owning parameter's list; a second Dispose finds
		/// nothing to remove, and List.Remove then just returns false.
		/// </summary>
		private class Unsubscriber : IDisposable
		{
			private BaseTechnologicalSurfaceParameter<TReference> _observable;

			private ObserverWeakWrapper _observer;

			public Unsubscriber(BaseTechnologicalSurfaceParameter<TReference> observable, ObserverWeakWrapper observer)
			{
				if(observable == null)
				{
					throw new ArgumentNullException("observable");
				}
				if(observer == null)
				{
					throw new ArgumentNullException("observer");
				}

				_observable = observable;
				_observer = observer;
			}

			public void Dispose()
			{
				_observable._observers.Remove(_observer);
			}
		}

		private class ObserverWeakWrapper
		{
			private BaseTechnologicalSurfaceParameter<TReference> _observable;

			private System.WeakReference _observerWeakReference;

			public IObserver<BaseTechnologicalSurfaceParameterNotify> Observer
			{
				get
				{
					// Dead targets are pruned lazily: reading Observer on a collected wrapper
					// removes it from _observers, so code reading it must not be iterating
					// _observers itself.
					if(!_observerWeakReference.IsAlive)
					{
						_observable._observers.Remove(this);
						return null;
					}

					return _observerWeakReference.Target as IObserver<BaseTechnologicalSurfaceParameterNotify>;
				}
			}

			public ObserverWeakWrapper(BaseTechnologicalSurfaceParameter<TReference> observable, IObserver<BaseTechnologicalSurfaceParameterNotify> observer)
			{
				if(observable == null)
				{
					throw new ArgumentNullException("observable");
				}
				if(observer == null)
				{
					throw new ArgumentNullException("observer");
				}

				_observable = observable;
				_observerWeakReference = new WeakReference(observer);
			}
		}

		private List<ObserverWeakWrapper> _observers = new List<ObserverWeakWrapper>();

		public BaseTechnologicalSurfaceParameter(TReference reference) : base(reference)
		{
		}

		protected override IParameterMacro CreateParameterMacro(string expression, string defaultValue)
		{
			return new SurfaceParameterMacro<TReference>(new SurfaceParameterMacroContext<TReference>(this), expression, defaultValue);
		}

		IDisposable IObservable<BaseTechnologicalSurfaceParameterNotify>.Subscribe(IObserver<BaseTechnologicalSurfaceParameterNotify> observer)
		{
			ObserverWeakWrapper newObserver = new ObserverWeakWrapper(this, observer);
			_observers.Add(newObserver);

			return new Unsubscriber(this, newObserver);
		}

		internal void UpdateUIObject()
		{
			// Iterating a copy lets the Observer getter, or an OnNext handler that disposes its
			// subscription, remove entries without breaking the loop.
			foreach(var obs in _observers.ToArray())
			{
				if(obs.Observer != null)
				{
					obs.Observer.OnNext(new UpdateUIObjectNotify());
				}
			}
		}
	}
}
