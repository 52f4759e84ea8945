/*
 * Connects view models implementing INotifyPropertyChanged to the subscription helper. Subscribe
 * and Unsubscribe go through one static WeakEventManagerEx shared by all adapters, and each event
 * reaches Handler as sender and property name; the properties argument is not consulted.
 * TryAddProperty finds a matching public property by reflection and registers a PropertyData with
 * a typed getter.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Core.Settings;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.PropertyAdapters
{
	public class NotifyPropertyChangedAdapter : IPropertyChangeAdapter
	{
		/// <summary>
		/// x =&gt; x.OnEvent turns the list's OnEvent(object, PropertyChangedEventArgs) into the
		/// PropertyChangedEventHandler that gets attached.
		/// </summary>
		private static readonly WeakEventManagerEx<INotifyPropertyChanged, PropertyChangedEventHandler,
			object, PropertyChangedEventArgs> _manager =

			new WeakEventManagerEx<INotifyPropertyChanged, PropertyChangedEventHandler,
				object, PropertyChangedEventArgs>(
				x => x.OnEvent,
				(x, y) => x.PropertyChanged += y,
				(x, y) => x.PropertyChanged -= y);

		/// <inheritdoc />
		public Action<object, string> Handler { get; set; }

		/// <inheritdoc />
		public bool CanSubscribe(
			Type type)
		{
			return TypeHelper.GetInterfaces(type)
				.Any(x => x == typeof(INotifyPropertyChanged));
		}

		/// <inheritdoc />
		public void Subscribe(
			object vm,
			PropertyData[] properties)
		{
			if (!(vm is INotifyPropertyChanged npe))
			{
				return;
			}

			_manager.SubscribeEvent(npe,
				new Action<object, PropertyChangedEventArgs>(Npe_PropertyChanged));
		}

		private void Npe_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Handler is read on each event, so one set after Subscribe still applies; when it is
			// null the event is dropped.
			Handler?.Invoke(sender, e.PropertyName);
		}

		/// <inheritdoc />
		public void Unsubscribe(
			object vm,
			PropertyData[] properties)
		{
			if (!(vm is INotifyPropertyChanged npe))
			{
				return;
			}

			_manager.UnSubscribeEvent(npe,
				new Action<object, PropertyChangedEventArgs>(Npe_PropertyChanged));
		}

		/// <inheritdoc />
		public bool TryAddProperty(
			string propertyName,
			Type vmType,
			Type propertyType,
			Action<PropertyData> register)
		{
			if (!CanSubscribe(vmType))
			{
				return false;
			}

			// Closes the generic RegisterPropertyImpl over both types at run time. Its exceptions
			// come out wrapped in TargetInvocationException.
			return (bool) GetType()
				.GetMethod(nameof(RegisterPropertyImpl), BindingFlags.NonPublic | BindingFlags.Instance)
				.MakeGenericMethod(vmType, propertyType)
				.Invoke(this, new object[] { propertyName, register });
		}

		private bool RegisterPropertyImpl<TViewModel, TProperty>(
			string propertyName,
			Action<PropertyData> register)
		{
			var vmType = typeof(TViewModel);
			// Takes the first public instance property, on vmType and the interfaces FlattenMany
			// yields, that has this name and a type passing IsInherit<TProperty>.
			var info = vmType
				.AsEnumerable().SkipNulls()
				.FlattenMany(x => x.GetInterfaces())
				.SelectMany(x => x.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				.FirstOrDefault(x =>
					x.Name == propertyName &&
					x.PropertyType.IsInherit<TProperty>());

			if (info == null)
			{
				return false;
			}

			CheckPropertyType<TProperty>(info);
			var data = CreatePropertyData<TViewModel, TProperty>(propertyName, info, vmType);
			register(data);
			return true;
		}

		private PropertyData CreatePropertyData<TViewModel, TProperty>(
			string propertyName,
			PropertyInfo info,
			Type vmType)
		{
			// Objects that are not TViewModel read as null; property values are boxed.
			var getter = info.BuildTypedGetter<TViewModel, TProperty>();
			var data = new PropertyData(
				vmType,
				propertyName,
				typeof(TProperty),
				x => x is TViewModel impl
					? (object) getter(impl)
					: null,
				GetType(),
				null);
			return data;
		}

		private void CheckPropertyType<TProperty>(
			PropertyInfo info)
		{
			var type = info.PropertyType;
			var expectedType = typeof(TProperty);

			if (type == expectedType)
			{
				return;
			}

			// Otherwise the type passes when its base chain or interfaces hold TProperty or a
			// subclass of it. For example, a List<int> property passes for IEnumerable<int>.
			var interfaces = TypeHelper.GetAllParentTypes(type);

			if (interfaces.Any(x => x == expectedType || x.IsSubclassOf(expectedType)))
			{
				return;
			}

			throw new InvalidOperationException();
		}
	}
}
