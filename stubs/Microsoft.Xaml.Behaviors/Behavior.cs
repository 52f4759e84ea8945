// Compile-only stand-in for Microsoft.Xaml.Behaviors: a behavior attached to an element (through
// Interaction.GetBehaviors), told when it is attached and detached.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
	public abstract class Behavior : Freezable
	{
		protected DependencyObject AssociatedObjectCore { get; private set; }

		/// <summary>
		/// Attach makes no checks here: it takes any object and re-attaches freely, whereas the
		/// library throws InvalidOperationException if the behavior is already attached elsewhere
		/// or the object does not fit Behavior&lt;T&gt;.
		/// </summary>
		public void Attach(DependencyObject dependencyObject)
		{
			AssociatedObjectCore = dependencyObject;
			OnAttached();
		}

		public void Detach()
		{
			OnDetaching();
			AssociatedObjectCore = null;
		}

		protected virtual void OnAttached()
		{
		}

		protected virtual void OnDetaching()
		{
		}

		protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
	}

	public abstract class Behavior<T> : Behavior where T : DependencyObject
	{
		protected T AssociatedObject => (T)AssociatedObjectCore;
	}

	public sealed class BehaviorCollection : ObservableCollection<Behavior>
	{
		internal DependencyObject Owner { get; set; }

		protected override void InsertItem(int index, Behavior item)
		{
			base.InsertItem(index, item);
			if (Owner != null)
				item.Attach(Owner);
		}

		protected override void RemoveItem(int index)
		{
			if (Owner != null)
				this[index].Detach();
			base.RemoveItem(index);
		}
	}

	public static class Interaction
	{
		private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
			"ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

		public static BehaviorCollection GetBehaviors(DependencyObject obj)
		{
			var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
			if (behaviors == null)
			{
				behaviors = new BehaviorCollection { Owner = obj };
				obj.SetValue(BehaviorsProperty, behaviors);
			}

			return behaviors;
		}
	}
}
