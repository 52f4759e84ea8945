namespace SelroLia.DOCs.Model.Internal.Search
{
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Data.Mail;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class IsNotCurrentUserOperator
	/// <summary>
	/// Negates the current-user operator locally and builds a server term for values other than the
	/// current user.
	/// </summary>
	internal class IsNotCurrentUserOperator : IsCurrentUserOperator
	{
		public IsNotCurrentUserOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.IsNotCurrentUser;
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
			return !base.Compare(firstOperand, secondOperand);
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
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return SelroLia.DOCs.Resources.Strings.Texts.NotCurrentUser;
		}
		#region Internal members of IsNotCurrentUserOperator

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			SearchTerm term = source.CreateSearchTerm();
			term.Operation = OperationType.NotEqual;
			// Older versions turned the operation into a null test for the protection lock state
			// field; 014's SystemFields has no such field in this version, so no search field
			// carries it and the inequality stays.

			if (term.First is MailSearchField)
			{
				// Mail fields are compared with the current user id.
				term.Second = ValueOperand.Create(source.Owner.Filter.Connection.ClientView.UserId);
			}
			else
			{
				// For other fields, a parameter id of -5 takes the client view id instead of the
				// user id; the cast fails if the first operand is not a search field.
				int id = ((SearchField)term.First).ParameterId == -5
					? source.Owner.Filter.Connection.ClientView.Id
					: source.Owner.Filter.Connection.ClientView.UserId;
				term.Second = ValueOperand.Create(id);
			}

			return term;
		}

		internal override OperationType ServerOperationType { get { throw new System.NotSupportedException(); } }
		#endregion
	}
	#endregion
}
