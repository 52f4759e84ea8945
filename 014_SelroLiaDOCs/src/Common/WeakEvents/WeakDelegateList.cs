using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelroLia.DOCs.Common.WeakEvents
{
	/// <summary>
	/// Delegates held by their method and a weak reference to their target, so a listener does not
	/// keep its object alive. Two delegates over the same method and target are the same listener.
	/// </summary>
	internal sealed class WeakDelegateList<TDelegate> where TDelegate : class
	{
		private readonly List<(MethodInfo Method, WeakReference Target, bool IsStatic)> _items = new List<(MethodInfo, WeakReference, bool)>();

		public int Count
		{
			get
			{
				lock (_items)
				{
					RemoveDead();
					return _items.Count;
				}
			}
		}

		public void Add(TDelegate handler)
		{
			if (handler == null)
				return;

			lock (_items)
			{
				RemoveDead();
				foreach (var d in ((Delegate)(object)handler).GetInvocationList())
					_items.Add((d.Method, d.Target == null ? null : new WeakReference(d.Target), d.Target == null));
			}
		}

		public void Remove(TDelegate handler)
		{
			if (handler == null)
				return;

			lock (_items)
			{
				foreach (var d in ((Delegate)(object)handler).GetInvocationList())
				{
					var index = _items.FindIndex(x => x.Method == d.Method && (x.IsStatic ? d.Target == null : ReferenceEquals(x.Target.Target, d.Target)));
					if (index >= 0)
						_items.RemoveAt(index);
				}

				RemoveDead();
			}
		}

		/// <summary>
		/// One delegate calling every listener still alive, or null when there is none.
		/// </summary>
		public TDelegate GetInvocator()
		{
			List<Delegate> delegates;
			lock (_items)
			{
				RemoveDead();
				delegates = _items.Select(x => x.IsStatic
						? Delegate.CreateDelegate(typeof(TDelegate), x.Method, false)
						: CreateForTarget(x.Target.Target, x.Method))
					.Where(x => x != null)
					.ToList();
			}

			return (TDelegate)(object)Delegate.Combine(delegates.ToArray());
		}

		private static Delegate CreateForTarget(object target, MethodInfo method)
		{
			return target == null ? null : Delegate.CreateDelegate(typeof(TDelegate), target, method, false);
		}

		private void RemoveDead()
		{
			_items.RemoveAll(x => !x.IsStatic && !x.Target.IsAlive);
		}
	}
}
