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

		/// <summary>
		/// searchMode is ignored here, unlike DevExpress, where it chooses between local services
		/// and those of parent view models.
		/// </summary>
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

	public interface ISupportParameter
	{
		object Parameter { get; set; }
	}

	public interface ISupportParentViewModel
	{
		object ParentViewModel { get; set; }
	}

	/// <summary>
	/// The view model base: property bag values, the parameter and parent view model a view hands
	/// down, and services found locally or through the parent.
	/// </summary>
	public abstract class ViewModelBase : BindableBase, ISupportServices, ISupportParameter, ISupportParentViewModel
	{
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		private IServiceContainer _serviceContainer;
		private object _parameter;

		public IServiceContainer ServiceContainer => _serviceContainer ??= new ServiceContainer();

		object ISupportParameter.Parameter
		{
			get => _parameter;
			set
			{
				_parameter = value;
				OnParameterChanged(value);
			}
		}

		/// <summary>
		/// Setting it runs no change hook here, unlike the DevExpress ViewModelBase.
		/// </summary>
		object ISupportParentViewModel.ParentViewModel { get; set; }

		protected virtual void OnParameterChanged(object parameter)
		{
		}

		protected T GetService<T>(ServiceSearchMode searchMode = ServiceSearchMode.PreferLocal) where T : class
		{
			var service = searchMode == ServiceSearchMode.PreferParents ? null : ServiceContainer.GetService<T>(searchMode);
			var parent = ((ISupportParentViewModel)this).ParentViewModel as ISupportServices;
			return service ?? parent?.ServiceContainer.GetService<T>(searchMode) ?? ServiceContainer.GetService<T>(searchMode);
		}

		protected T GetValue<T>([CallerMemberName] string propertyName = null)
			=> _values.TryGetValue(propertyName, out var value) ? (T)value : default;

		protected bool SetValue<T>(T value, [CallerMemberName] string propertyName = null) => SetValue(value, null, propertyName);

		protected bool SetValue<T>(T value, Action changedCallback, [CallerMemberName] string propertyName = null)
		{
			if (EqualityComparer<T>.Default.Equals(GetValue<T>(propertyName), value))
				return false;
			_values[propertyName] = value;
			RaisePropertyChanged(propertyName);
			changedCallback?.Invoke();
			return true;
		}

		protected void RaisePropertiesChanged(params string[] propertyNames)
		{
			foreach (var name in propertyNames)
				RaisePropertyChanged(name);
		}
	}

	public enum MessageButton
	{
		OK,
		OKCancel,
		YesNoCancel,
		YesNo
	}

	public enum MessageIcon
	{
		None,
		Error,
		Question,
		Warning,
		Information
	}

	public enum MessageResult
	{
		None,
		OK,
		Cancel,
		Yes,
		No
	}

	public interface IMessageBoxService
	{
		MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult);
	}

	public static class MessageBoxServiceExtensions
	{
		public static MessageResult ShowMessage(this IMessageBoxService service, string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult = MessageResult.None)
			=> service.Show(messageBoxText, caption, button, icon, defaultResult);
	}

	public interface IFileInfo
	{
		string DirectoryName { get; }

		string Name { get; }
	}

	public static class FileInfoExtensions
	{
		public static string GetFullName(this IFileInfo fileInfo) => System.IO.Path.Combine(fileInfo.DirectoryName, fileInfo.Name);
	}

	public interface IOpenFileDialogService
	{
		string Filter { get; set; }

		IFileInfo File { get; }

		bool ShowDialog();
	}

	public interface IFolderBrowserDialogService
	{
		string ResultPath { get; }

		bool ShowDialog();
	}

	public interface ISaveFileDialogService
	{
		string DefaultFileName { get; set; }

		IFileInfo File { get; }

		bool ShowDialog();

		string GetFullFileName();
	}
}

namespace DevExpress.Mvvm.DataAnnotations
{
	/// <summary>
	/// Marks a view model method the view binds as a command (named after the method, with "Command").
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute
	{
		/// <summary>
		/// Nothing in this stub turns marked methods into commands, unlike DevExpress, whose
		/// ViewModelBase adds a bindable command property for each one.
		/// </summary>
		public string Name { get; set; }

		public string CanExecuteMethodName { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class AsyncCommandAttribute : CommandAttribute
	{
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

		/// <summary>
		/// There is no detach: removing a behavior from the collection leaves it attached, unlike
		/// DevExpress, which detaches it.
		/// </summary>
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

		/// <summary>
		/// When set, the command gets what it makes of the event's sender and arguments.
		/// </summary>
		public IEventArgsConverter EventArgsConverter { get; set; }

		public bool PassEventArgsToCommand { get; set; }

		protected override void OnAttached()
		{
			var eventInfo = AssociatedObject.GetType().GetEvent(EventName);
			var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(EventToCommand).GetMethod(nameof(OnEvent), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance));
			eventInfo.AddEventHandler(AssociatedObject, handler);
		}

		private void OnEvent(object sender, EventArgs e)
		{
			var parameter = EventArgsConverter != null ? EventArgsConverter.Convert(sender, e) : PassEventArgsToCommand ? e : CommandParameter;
			if (Command != null && Command.CanExecute(parameter))
				Command.Execute(parameter);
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

		public IFileInfo File => _fileName == null ? null : new FileInfoWrapper(_fileName);
	}

	internal sealed class FileInfoWrapper : IFileInfo
	{
		public FileInfoWrapper(string fileName)
		{
			DirectoryName = System.IO.Path.GetDirectoryName(fileName);
			Name = System.IO.Path.GetFileName(fileName);
		}

		public string DirectoryName { get; }

		public string Name { get; }
	}

	public class OpenFileDialogService : ServiceBase, IOpenFileDialogService
	{
		public string Filter { get; set; }

		public IFileInfo File { get; private set; }

		public bool ShowDialog()
		{
			var dialog = new Microsoft.Win32.OpenFileDialog { Filter = Filter ?? string.Empty };
			if (dialog.ShowDialog() != true)
				return false;
			File = new FileInfoWrapper(dialog.FileName);
			return true;
		}
	}

	public class FolderBrowserDialogService : ServiceBase, IFolderBrowserDialogService
	{
		public string ResultPath { get; private set; }

		public bool ShowDialog()
		{
			using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
			{
				if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					return false;
				ResultPath = dialog.SelectedPath;
				return true;
			}
		}
	}

	public class MessageBoxService : ServiceBase, IMessageBoxService
	{
		/// <summary>
		/// defaultResult is ignored here, unlike DevExpress, which makes it the box's preselected
		/// result.
		/// </summary>
		public MessageResult Show(string messageBoxText, string caption, MessageButton button, MessageIcon icon, MessageResult defaultResult)
		{
			var result = MessageBox.Show(messageBoxText, caption, (MessageBoxButton)(int)button, icon switch
			{
				MessageIcon.Error => MessageBoxImage.Error,
				MessageIcon.Question => MessageBoxImage.Question,
				MessageIcon.Warning => MessageBoxImage.Warning,
				MessageIcon.Information => MessageBoxImage.Information,
				_ => MessageBoxImage.None
			});
			return result switch
			{
				MessageBoxResult.OK => MessageResult.OK,
				MessageBoxResult.Cancel => MessageResult.Cancel,
				MessageBoxResult.Yes => MessageResult.Yes,
				MessageBoxResult.No => MessageResult.No,
				_ => MessageResult.None
			};
		}
	}

	/// <summary>
	/// Turns an event's arguments into the command parameter of an EventToCommand.
	/// </summary>
	public abstract class EventArgsConverterBase<TArgs> : IEventArgsConverter
	{
		protected abstract object Convert(object sender, TArgs args);

		object IEventArgsConverter.Convert(object sender, object args) => Convert(sender, (TArgs)args);
	}

	public interface IEventArgsConverter
	{
		object Convert(object sender, object args);
	}
}
