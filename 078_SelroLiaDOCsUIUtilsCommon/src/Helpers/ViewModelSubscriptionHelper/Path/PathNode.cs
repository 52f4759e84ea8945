using System;
using SelroLia.DOCs.Common.WeakEvents;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path
{
	/// <summary>
	/// A node of a concrete change path; the item is held weakly so the path does not keep view
	/// model objects alive.
	/// </summary>
	public class PathNode : PathNodeBase<PathNode>
	{
		private readonly WeakStorage _item;

		/// <summary>
		/// Получает слабое значение <see cref="WeakStorage.Value"/>, на которое ссылается этот элемент.
		/// </summary>
		public object Item => _item?.IsAlive == true ? _item.Value : null;

		/// <summary>
		/// Получает значение, указывающее, действительно ли слабое значение доступно для обращения.
		/// </summary>
		/// <returns>
		/// Возвращает true, если слабое значение действительно доступно для обращения; в противном случае — false.
		/// </returns>
		public bool IsAlive => _item?.IsAlive ?? true;

		/// <inheritdoc />
		public PathNode(PathNodeType nodeType, string propertyName, Type elemenType, object item)
			: base(nodeType, propertyName, elemenType)
		{
			_item = item == null ? null : new WeakStorage(item);
		}

		/// <inheritdoc />
		public override PathNode SetElemenType(Type type)
		{
			// The new node wraps the current item again; if the item was already collected it
			// becomes a node without an item, which then counts as alive.
			return new PathNode(this.NodeType, this.PropertyName, type, this.Item);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return Item?.ToString() ?? ElemenType.Name;
		}
	}
}
