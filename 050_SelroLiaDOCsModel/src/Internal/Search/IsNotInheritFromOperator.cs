namespace SelroLia.DOCs.Model.Internal.Search
{
	using System.Linq;
	using System.Collections.Generic;

	using SelroLia.DOCs.Errors;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.Classes;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class IsNotInheritFromOperator
	/// <summary>
	/// Tests that one class does not inherit from another; the server term excludes the class and
	/// its descendants.
	/// </summary>
	internal class IsNotInheritFromOperator : ComparisonOperator
	{
		public IsNotInheritFromOperator()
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
				return ComparisonOperatorType.IsNotInheritFrom;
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
			if (firstClass == null || (secondClass = secondOperand as ClassObject) == null)
			{
				// Missing or non-class operands give false here too, so the local result is not
				// the exact negation of the inherit operator.
				return false;
			}

			return !firstClass.IsInherit(secondClass);
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return SelroLia.DOCs.Resources.Strings.Texts.NotInheritFromText;
		}
		#endregion
		#region Internal members of IsNotInheritFromOperator
		/// <summary>
		/// Создает серверную версию узла
		/// </summary>
		/// <param name="source">Узел клиентской версии</param>
		/// <param name="formulaContext">The context in which to find the link objects.</param>
		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			ClassObject @class = ClassObjectFinderHelper.Find(source.GetValueForSearch(formulaContext), source);
			// The class itself is excluded along with its descendants.
			List<int> classIds = @class.GetAllChildClasses().Select(c => c.Id).Union(new[] { @class.Id }).ToList();

			SearchTerm term = source.CreateSearchTerm();
			term.Operation = OperationType.IsNotOneOf;
			term.Second = ValueListOperand.Create(classIds);

			return term;
		}

		internal override OperationType ServerOperationType { get { throw new System.NotSupportedException(); } }
		#endregion
	}
	#endregion
}
