namespace SelroLia.DOCs.Model.Internal.Search
{
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class IsLockedOperator
	/// <summary>
	/// Tests only that a lock exists, whoever holds it.
	/// </summary>
	internal class IsLockedOperator : ComparisonOperator
	{
		public IsLockedOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.IsLocked;
			}
		}

		#region SupportsSecondOperand
		/// <summary>
		/// Определяет, использует ли данный оператор второй операнд в сравнениях
		/// </summary>
		public override bool SupportsSecondOperand
		{
			get { return false; }
		}
		#endregion // SupportsSecondOperand

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда</param>
		/// <param name="secondOperand">Второе значение операнда</param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			return firstOperand is ClientView;
		}
		#region Internal members of TermGroupItem

		internal override OperationType ServerOperationType { get { throw new System.NotSupportedException(); } }

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return SelroLia.DOCs.Resources.Strings.Texts.ByAnyUser;
		}

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			SearchTerm term = source.CreateSearchTerm();
			// On the server a lock counts as present when its value is not zero.
			term.Operation = OperationType.NotEqual;
			term.Second = ValueOperand.Create(0);
			return term;
		}
		#endregion
	}
	#endregion
}
