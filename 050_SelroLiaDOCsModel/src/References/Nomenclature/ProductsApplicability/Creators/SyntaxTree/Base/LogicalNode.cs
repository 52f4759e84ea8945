using System.Text;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree.Base
{
	/// <summary>
	/// Базовый класс узла АСД для логического выражения.
	/// </summary>
	internal abstract class LogicalNode
	{
		/// <summary>
		/// Левый операнд для бинарной операции.
		/// </summary>
		public LogicalNode Left { get; protected set; }

		/// <summary>
		/// Правый операнд для бинарной операции.
		/// </summary>
		public LogicalNode Right { get; protected set; }

		/// <summary>
		/// Тип узла АСД.
		/// </summary>
		public abstract NodeTypes NodeType { get; }

		/// <summary>
		/// Создает экземпляр LogicalNode. 
		/// </summary>
		protected LogicalNode()
		{
		}

		/// <summary>
		/// Рекурсивно преобразует логическое выражение в ДНФ. 
		/// </summary>
		public abstract LogicalNode TransferToDNF();

		/// <summary>
		/// Добавляет логическое выражение в StringBuilder. 
		/// </summary>
		public abstract void Append(StringBuilder builder);

		/// <summary>
		/// Рекурсивно удаляет двойное отрицание. 
		/// </summary>
		protected LogicalNode RemoveDoubleNegation(LogicalNode node)
		{
			// Only one pair of NOTs is stripped. The inner child is then normalized, which also
			// removes further pairs below it.
			if (node is NotNode notNode && notNode.Child is NotNode innerNotNode)
			{
				return innerNotNode.Child.TransferToDNF();
			}
			// If there is no double negation, the node is returned unchanged and is not normalized
			// here.
			return node;
		}
	}
}
