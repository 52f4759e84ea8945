/*
 * Computes, once per type, the type's base-class chain plus its interfaces, and caches the result
 * in a static dictionary shared by every caller. GetAllParentTypes and GetTypesForMatching return
 * the whole list, starting with the type itself; GetInterfaces returns only the interface part.
 * When the BaseType walk meets a constructed ObservableCollection<T>, an IObservableCollection<T>
 * entry is placed ahead of the interfaces the type reports.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper
{
	public static class TypeHelper
	{
		/// <summary>
		/// Возвращает <see cref="Type"/>'ы для сопостовления с типом событий, необходимых для ViewModel.
		/// </summary>
		public static Type[] GetTypesForMatching(
			object vm)
		{
			// vm must not be null, since vm.GetType() would throw NullReferenceException.
			return GetAllParentTypes(vm.GetType());
		}

		public static Type[] GetAllParentTypes(
			Type vmType)
		{
			return Get(vmType).Parent;
		}

		public static Type[] GetInterfaces(
			Type itemType)
		{
			return  Get(itemType).Interfaces;
		}

		private static (Type[] Parent, Type[] Interfaces) Get(
			Type vmType)
		{
			// The list is built outside the lock. A second lookup inside the lock keeps the first
			// stored result when two threads race, so all callers share the same cached arrays.
			lock (_cache)
			{
				if (_cache.TryGetValue(vmType, out var value))
				{
					return value;
				}
			}

			Type[] parent, interfaces;
			{
				var types = GetAllParentTypesBase(vmType).ToArray();

				parent = types.Select(x => x.Type).ToArray();
				interfaces = types
					.Where(x => x.IsInterface)
					.Select(x => x.Type).ToArray();
			}

			lock (_cache)
			{
				if (_cache.TryGetValue(vmType, out var value))
				{
					return value;
				}

				value = (parent, interfaces);
				_cache.Add(vmType, value);
				return value;
			}
		}

		private static IEnumerable<(Type Type, bool IsInterface)> GetAllParentTypesBase(
			Type vmType)
		{
			var type = vmType;
			var currentType = type;
			while (currentType != null)
			{
				yield return (currentType, false);
				currentType = currentType.BaseType;
			}

			// Interfaces come from the original type, after the whole base chain. For example,
			// UpdatedObservableCollection<int> yields itself, ObservableCollection<int>,
			// Collection<int>, object, and then its interfaces.
			var interfaces = GetInterfacesBase(type).ToArray();
			foreach (var item in interfaces)
			{
				yield return (item, true);
			}
		}

		/// <summary>
		/// Возвращает все интерфейсы объекта с учётом интерфейса обёртки для типа элементов в IObservableCollection.
		/// </summary>
		private static IEnumerable<Type> GetInterfacesBase(
			Type itemType)
		{
			var observableCollection = itemType.Flatten(x => x.BaseType)
				.FirstOrDefault(x =>
					x.IsConstructedGenericType &&
					x.GetGenericTypeDefinition() == typeof(ObservableCollection<>));

			if (observableCollection != null)
			{
				var elementType = observableCollection.GenericTypeArguments.FirstOrDefault();
				var observableCollectionType = typeof(IObservableCollection<>).MakeGenericType(elementType);
				yield return (observableCollectionType);
			}

			var results = itemType.GetInterfaces();

			foreach (var result in results)
			{
				yield return result;
			}
		}

		private static readonly Dictionary<Type, (Type[] Parent, Type[] Interfaces)> _cache =
			new Dictionary<Type, (Type[] Parent, Type[] Interfaces)>();
	}
}
