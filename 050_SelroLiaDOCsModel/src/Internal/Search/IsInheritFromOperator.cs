namespace SelroLia.DOCs.Model.Internal.Search
{
	using System.Linq;
	using System.Collections.Generic;

	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.Classes;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class IsInheritFromOperator
	/// <summary>
	/// Tests whether one class inherits from another, and builds a server term listing the class
	/// and all its descendants.
	/// </summary>
	internal class IsInheritFromOperator : ComparisonOperator
	{
		public IsInheritFromOperator()
		{
		}

		#region Public members of ComparisonOperator
		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.IsInheritFrom;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			ClassObject firstClass = firstOperand as ClassObject;
			ClassObject secondClass;
			// Either operand not being a class makes the result false, so a missing value never
			// matches.
			if (firstClass == null || (secondClass = secondOperand as ClassObject) == null)
			{
				return false;
			}

			return firstClass.IsInherit(secondClass);
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return SelroLia.DOCs.Resources.Strings.Texts.InheritFromText;
		}
		#endregion
		#region Internal members of IsInheritFromOperator
		/// <summary>
		/// Создает серверную версию узла
		/// </summary>
		/// <param name="source">Узел клиентской версии</param>
		/// <param name="formulaContext">The context in which to find the link objects.</param>
		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			// The result of the finder is used without a null check, so it must always yield a
			// class here.
			ClassObject @class = ClassObjectFinderHelper.Find(source.GetValueForSearch(formulaContext), source);
			// The class itself is added to its descendants, so objects of exactly that class also
			// match; Union drops any duplicate id.
			List<int> classIds = @class.GetAllChildClasses().Select(c => c.Id).Union(new[] { @class.Id }).ToList();

			SearchTerm term = source.CreateSearchTerm();
			term.Operation = OperationType.IsOneOf;
			term.Second = ValueListOperand.Create(classIds);
			return term;
		}

		internal override OperationType ServerOperationType { get { throw new System.NotSupportedException(); } }
		#endregion
	}
	#endregion
}
