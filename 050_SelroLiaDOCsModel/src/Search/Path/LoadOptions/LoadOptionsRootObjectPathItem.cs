using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.IO.Serialization;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.LoadOptions
{
	/// <summary>
	/// Параметр загрузки объектов, представляющий корневой объект иерархии.
	/// </summary>
	public sealed class LoadOptionsRootObjectPathItem : GroupPathItem
	{
		internal LoadOptionsRootObjectPathItem(LoadOptionsGroupPathItem parent, ParameterGroup group)
			: base(parent, group)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));
		}

		/// <summary>
		/// Имя элемента пути.
		/// </summary>
		public override String Name => LoadOptionsParameter.RootObject.GetName();

		/// <summary>
		/// Тип элемента пути.
		/// </summary>
		public override PathItemType Type => PathItemType.LoadOptionsRootObject;

		/// <summary>
		/// Serialized by the enum name so that the parent's AddItem can find it again through
		/// Enum.TryParse.
		/// </summary>
		internal override String Serialize(ObjectSerializationMode mode)
		{
			return mode switch
			{
				ObjectSerializationMode.Name => Name,
				_ => LoadOptionsParameter.RootObject.EnumToString()
			};
		}

		protected override PathItem Clone(PathItem parent)
		{
			var result = new LoadOptionsRootObjectPathItem((LoadOptionsGroupPathItem)parent, Group);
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

			return parent.FindChildItem<LoadOptionsRootObjectPathItem>(PathItemType.LoadOptionsRootObject) ??
				   throw new InvalidOperationException(PathItemType.LoadOptionsRootObject.EnumToString());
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
		/// The root object is applied as a load setting, so it never filters matched objects.
		/// </summary>
		internal override Boolean Match(Int32 index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, Object value)
		{
			return true;
		}
	}
}
