// Compile-only stand-in for DevExpress.Mvvm: the view model base with its service container, the
// save-file dialog service and the behaviours that attach services to a view.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm
{
	public enum ServiceSearchMode
	{
		PreferLocal,
		LocalOnly,
		PreferParents
	}

	public interface IServiceContainer
	{
		T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class;

		void RegisterService(object service);
	}

	public class ServiceContainer : IServiceContainer
	{
		private readonly List<object> _services = new List<object>();

		public T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class => _services.OfType<T>().LastOrDefault();

		public void RegisterService(object service) => _services.Add(service);
	}

	public interface ISupportServices
	{
		IServiceContainer ServiceContainer { get; }
	}

	public abstract class BindableBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected bool SetValue<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(storage, value))
				return false;
			storage = value;
			RaisePropertyChanged(propertyName);
			return true;
		}

		protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	public abstract class ViewModelBase : BindableBase, ISupportServices
	{
		private IServiceContainer _serviceContainer;

		public IServiceContainer ServiceContainer => _serviceContainer ??= new ServiceContainer();
	}

	public interface ISaveFileDialogService
	{
		string DefaultFileName { get; set; }

		bool ShowDialog();

		string GetFullFileName();
	}
}

namespace DevExpress.Mvvm.UI.Interactivity
{
	public abstract class Behavior : Freezable
	{
		public DependencyObject AssociatedObject { get; private set; }

		internal void Attach(DependencyObject element)
		{
			AssociatedObject = element;
			OnAttached();
		}

		protected virtual void OnAttached()
		{
		}

		protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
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
	}

	public static class Interaction
	{
		public static readonly DependencyProperty BehaviorsProperty =
			DependencyProperty.RegisterAttached("BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction));

		public static BehaviorCollection GetBehaviors(DependencyObject element)
		{
			if (!(element.GetValue(BehaviorsProperty) is BehaviorCollection behaviors))
			{
				behaviors = new BehaviorCollection { Owner = element };
				element.SetValue(BehaviorsProperty, behaviors);
			}
			return behaviors;
		}
	}
}

namespace DevExpress.Mvvm.UI
{
	/// <summary>
	/// A service declared in a view: it is registered in the service container of the view's data
	/// context.
	/// </summary>
	public abstract class ServiceBase : Behavior
	{
		protected override void OnAttached()
		{
			if (AssociatedObject is FrameworkElement element)
			{
				Register(element.DataContext);
				element.DataContextChanged += (s, e) => Register(e.NewValue);
			}
		}

		private void Register(object dataContext) => (dataContext as ISupportServices)?.ServiceContainer.RegisterService(this);
	}

	/// <summary>
	/// Runs a command when the element it is attached to raises the named event.
	/// </summary>
	public class EventToCommand : Behavior
	{
		public string EventName { get; set; }

		public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(EventToCommand));

		public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(EventToCommand));

		public System.Windows.Input.ICommand Command
		{
			get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		protected override void OnAttached()
		{
			var eventInfo = AssociatedObject.GetType().GetEvent(EventName);
			var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(EventToCommand).GetMethod(nameof(OnEvent), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
			eventInfo.AddEventHandler(AssociatedObject, handler);
		}

		private void OnEvent(object sender, EventArgs e)
		{
			if (Command != null && Command.CanExecute(CommandParameter))
				Command.Execute(CommandParameter);
		}
	}

	public class SaveFileDialogService : ServiceBase, ISaveFileDialogService
	{
		private string _fileName;

		public string DefaultExt { get; set; }

		public string Filter { get; set; }

		public string InitialDirectory { get; set; }

		public string DefaultFileName { get; set; }

		public bool ShowDialog()
		{
			var dialog = new Microsoft.Win32.SaveFileDialog
			{
				DefaultExt = DefaultExt,
				Filter = Filter ?? string.Empty,
				InitialDirectory = InitialDirectory,
				FileName = DefaultFileName
			};
			if (dialog.ShowDialog() != true)
				return false;
			_fileName = dialog.FileName;
			return true;
		}

		public string GetFullFileName() => _fileName;
	}
}
