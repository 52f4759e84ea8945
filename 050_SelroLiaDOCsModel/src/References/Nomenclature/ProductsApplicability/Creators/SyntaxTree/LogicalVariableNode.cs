using System.Text;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree.Base;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators.SyntaxTree
{
	/// <summary>
	/// Узел представляющий переменную в логическом выражении. 
	/// </summary>
	internal class LogicalVariableNode : LogicalNode
	{
		/// <summary>
		/// Создает экземпляр LogicalVariableNode. 
		/// </summary>
		/// <param name="name">Имя переменной.</param>
		public LogicalVariableNode(string name)
		{
			// The name is written to the output without change and is the code that ends up in the
			// option record.
			Name = name;
		}

		/// <summary>
		/// Имя переменной.
		/// </summary>
		public string Name { get; }

		/// <inheritdoc/>
		public override NodeTypes NodeType => NodeTypes.Variable;

		/// <inheritdoc/>
		public override void Append(StringBuilder builder)
		{
			builder.Append(Name);
		}

		/// <inheritdoc/>
		public override LogicalNode TransferToDNF()
		{
			// A variable is already in DNF, so the same instance is returned.
			return this;
		}
	}
}
