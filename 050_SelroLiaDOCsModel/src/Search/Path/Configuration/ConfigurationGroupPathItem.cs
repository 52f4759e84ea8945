using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.IO.Serialization;
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Search.Path.Configuration
{
	/// <summary>
	/// Группа параметров конфигурации объектов.
	/// </summary>
	public sealed class ConfigurationGroupPathItem : PathItem
	{
		internal ConfigurationGroupPathItem(GroupPathItem parent)
			: base(parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));
		}

		/// <summary>
		/// Имя элемента пути.
		/// </summary>
		public override String Name => DefaultName;

		/// <summary>
		/// Тип элемента пути.
		/// </summary>
		public override PathItemType Type => PathItemType.ConfigurationGroup;

		/// <summary>
		/// Возвращает коллекцию дочерних элементов пути.
		/// </summary>
		/// <returns>Коллекция дочерних элементов пути.</returns>
		protected override List<PathItem> GetItems()
		{
			var allValues = AdvancedEnumsExtensions.EnumHelper<ConfigurationParameter>.AllValues;
			var result = new List<PathItem>(allValues.Length);
			foreach (var parameter in allValues)
			{
				result.Add(new ConfigurationParameterPathItem(this, parameter));
			}

			return result;
		}

		internal override String Serialize(ObjectSerializationMode mode)
		{
			return mode switch
			{
				ObjectSerializationMode.Name => Name,
				_ => Id
			};
		}

		/// <summary>
		/// Создаёт дочерний элемент по параметру поиска <paramref name="searchParameter"/>.
		/// </summary>
		/// <param name="searchParameter">Параметр поиска.</param>
		/// <returns>Дочерний элемент или null, если его не удалось создать.</returns>
		protected override PathItem TryCreateChildItem(Object searchParameter)
		{
			// Accepts an enum value, an enum member name, or a localized display name, tried in
			// that order. Anything else yields null.
			if (searchParameter is ConfigurationParameter parameter)
				return new ConfigurationParameterPathItem(this, parameter);

			if (searchParameter is String strValue)
			{
				if (Enum.TryParse(strValue, out ConfigurationParameter strParameter))
					return new ConfigurationParameterPathItem(this, strParameter);

				// A display name that matches no parameter leaves the loop and returns null.
				foreach (var item in AdvancedEnumsExtensions.EnumHelper<ConfigurationParameter>.AllValues.Select(p => new { Parameter  = p, Name = p.GetName() }))
				{
					if (item.Name == strValue)
						return new ConfigurationParameterPathItem(this, item.Parameter);
				}
			}

			return null;
		}

		/// <summary>
		/// The group has no operators of its own; terms are built on its parameter children.
		/// </summary>
		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>(0);
		}

		/// <summary>
		/// Существует реальное значение данного элемента пути или оно вычисляется из токена элемента пути показывает - вычисляемый или реальный.
		/// </summary>
		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.SupportedByChildren;

		/// <summary>
		/// Создает копию элемента.
		/// </summary>
		/// <param name="parent">Родительский элемент.</param>
		protected override PathItem Clone(PathItem parent)
		{
			var result = new ConfigurationGroupPathItem((GroupPathItem)parent);
			CopyTo(result);

			return result;
		}

		/// <summary>
		/// Возвращает элемент дерева пути, который является копией текущего.
		/// </summary>
		/// <param name="parent">Родитель элемента.</param>
		/// <returns>Элемент дерева пути, который является копией текущего.</returns>
		internal override PathItem FindCopyInParent(PathItem parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			return parent.FindChildItem<ConfigurationGroupPathItem>(PathItemType.ConfigurationGroup) ??
				   throw new InvalidOperationException(PathItemType.ConfigurationGroup.EnumToString());
		}

		/// <summary>
		/// Looks up an existing child by enum name and falls back to the display name. The base
		/// handles names that match neither.
		/// </summary>
		internal override Boolean AddItem(String name, Boolean throwOnError)
		{
			var result = FindChildItem<ConfigurationParameterPathItem>(name, items =>
				{
					if (Enum.TryParse(name, out ConfigurationParameter parameter))
						return items.FirstOrDefault(i => i.Parameter == parameter);
					return items.FirstOrDefault(i => i.Name == name);
				});

			if (result != null)
			{
				Path.Add(result);
				return true;
			}

			return base.AddItem(name, throwOnError);
		}

		/// <summary>
		/// Определяет равенство текущего экземпляра с другим объектом того же типа.
		/// </summary>
		/// <param name="other">Объект для сравнения.</param>
		/// <returns>Возвращает True, если заданный объект равен этому объекту; в противном случае возвращается False.</returns>
		protected override Boolean EqualsCore(PathItem other) => true;

		/// <summary>
		/// Вычисляет хеш-код для текущего объекта.
		/// </summary>
		/// <returns>Хеш-код для текущего объекта.</returns>
		protected override Int32 GetHashCodeCore()
		{
			return Type.GetHashCode();
		}

		/// <summary>
		/// The non-name serialization form is this fixed id, so it must stay stable for saved paths
		/// to load.
		/// </summary>
		internal const string Id = "$Configuration";

		internal static String DefaultName => Resources.Strings.Texts.ConfigurationContextPanelText;
	}
}
