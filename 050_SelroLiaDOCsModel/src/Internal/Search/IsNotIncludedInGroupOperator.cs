namespace SelroLia.DOCs.Model.Internal.Search
{
	using System.Linq;

	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.References.Users;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class IsNotIncludedInGroupOperator
	/// <summary>
	/// Negation of group membership; overrides the server term so it excludes the nested member
	/// ids.
	/// </summary>
	internal class IsNotIncludedInGroupOperator : IsIncludedInGroupOperator
	{
		public IsNotIncludedInGroupOperator()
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
				return ComparisonOperatorType.IsNotIncludedInGroup;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда - <b>UserReferenceObject</b> или <b>MailUser</b>.</param>
		/// <param name="secondOperand">Второе значение операнда - <b>UserReferenceObject</b></param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			// Since the base returns false for unknown or missing operands, this returns true for
			// them.
			return !base.Compare(firstOperand, secondOperand);
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return SelroLia.DOCs.Resources.Strings.Texts.NotIncludedInGroup;
		}
		#endregion
		#region Internal members of IsNotIncludedInGroupOperator
		/// <summary>
		/// Создает серверную версию узла
		/// </summary>
		/// <param name="source">Узел клиентской версии</param>
		/// <param name="formulaContext">The context in which to find the link objects.</param>
		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			SearchTerm term = source.CreateSearchTerm();

			UserReferenceObject user = source.GetValueForSearch(formulaContext) as UserReferenceObject;
			if (user != null)
			{
				// Excludes every nested member id of the group from the results.
				term.Operation = OperationType.IsNotOneOf;
				term.Second = ValueListOperand.Create(user.GetAllInternalUsersAndGroups().Select(u => u.Id).ToList());
			}
			else
			{
				term.Operation = OperationType.Equal;
				// With no group value the term matches a value of zero, as in the base operator.
				term.Second = ValueOperand.Create(0);
			}

			return term;
		}

		/// <summary>
		/// Reported as not-contains, mirroring the contains type of the base operator.
		/// </summary>
		internal override OperationType ServerOperationType { get { return OperationType.NotContain; } }
		#endregion
	}
	#endregion
}
