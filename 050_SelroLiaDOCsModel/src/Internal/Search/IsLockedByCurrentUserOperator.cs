namespace SelroLia.DOCs.Model.Internal.Search
{
	using System.Linq;
	using System.Collections.Generic;

	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class IsLockedByCurrentUserOperator
	/// <summary>
	/// Tests whether a record lock belongs to the user of the current connection, in any of that
	/// user's sessions.
	/// </summary>
	internal class IsLockedByCurrentUserOperator : ComparisonOperator
	{
		public IsLockedByCurrentUserOperator()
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
				return ComparisonOperatorType.IsLockedByCurrentUser;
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
			ClientView clientView = firstOperand as ClientView;
			// Compares user ids rather than sessions, so a lock taken by the same user from
			// another session still counts.
			return clientView != null && clientView.UserId == clientView.Connection.ClientView.UserId;
		}
		#endregion
		#region Internal members of TermGroupItem
		/// <summary>
		/// Создает серверную версию узла
		/// </summary>
		/// <param name="source">Узел клиентской версии</param>
		/// <param name="formulaContext">The context in which to find the link objects.</param>
		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			ServerConnection connection = source.Owner.Filter.Connection;

			int currentUserId = connection.ClientView.UserId;
			// The server term matches every client view of the current user; if the connection
			// lists none, the list is empty.
			List<int> clientViewIds = connection.ClientViews
				.Where(cv => cv.UserId == currentUserId)
				.Select(cv => cv.Id)
				.ToList();

			SearchTerm term = source.CreateSearchTerm();
			term.Operation = OperationType.IsOneOf;
			term.Second = ValueListOperand.Create(clientViewIds);
			return term;
		}

		internal override OperationType ServerOperationType { get { throw new System.NotSupportedException(); } }
		#endregion

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return SelroLia.DOCs.Resources.Strings.Texts.ByCurrentUser;
		}
	}
	#endregion
}
