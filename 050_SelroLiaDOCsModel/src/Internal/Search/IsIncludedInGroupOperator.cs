namespace SelroLia.DOCs.Model.Internal.Search
{
	using System.Linq;

	using SelroLia.DOCs.Errors;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Mail;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Users;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class IsIncludedInGroupOperator
	/// <summary>
	/// Tests whether a user, given directly or through a mail user, is among the users and groups
	/// nested in a given group.
	/// </summary>
	internal class IsIncludedInGroupOperator : ComparisonOperator
	{
		public IsIncludedInGroupOperator()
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
				return ComparisonOperatorType.IsIncludedInGroup;
			}
		}

		/// <summary>
		/// Сравнивает с помощью данного оператора сравнения два значения
		/// </summary>
		/// <param name="firstOperand">Первое значение операнда - <b>UserReferenceObject</b> или <b>MailUser</b></param>
		/// <param name="secondOperand">Второе значение операнда - <b>UserReferenceObject</b></param>
		/// <returns>Результат сравнения операндов</returns>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			// The first operand may be a user object or a mail user; any other type leaves the
			// user null and the comparison false.
			UserReferenceObject user = null;
			UserReferenceObject urObject = firstOperand as UserReferenceObject;
			if (urObject != null)
			{
				user = urObject;
			}
			else
			{
				MailUser mUser = firstOperand as MailUser;
				if (mUser != null)
				{
					user = mUser.User;
				}
			}

			UserReferenceObject group = secondOperand as UserReferenceObject;
			if (user == null || group == null)
			{
				return false;
			}

			// Membership uses the full nested set returned by the group, so a user inside a
			// subgroup also counts as included.
			return group.GetAllInternalUsersAndGroups().Contains(user);
		}

		/// <summary>
		/// Определяет, использует ли данный оператор второй операнд в сравнениях
		/// </summary>
		public override bool SupportsSecondOperand
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return SelroLia.DOCs.Resources.Strings.Texts.IncludedInGroup;
		}
		#endregion
		#region Internal members of IsIncludedInGroupOperator
		/// <summary>
		/// Создает серверную версию узла
		/// </summary>
		/// <param name="source">Узел клиентской версии</param>
		/// <param name="formulaContext">The context in which to find the link objects.</param>
		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			SearchTerm term = source.CreateSearchTerm();

			// With no group value the term falls back to equality with zero instead of an empty
			// list.
			UserReferenceObject user = source.GetValueForSearch(formulaContext) as UserReferenceObject;
			if (user != null)
			{
				term.Operation = OperationType.IsOneOf;
				// The server term lists the ids of every nested member, so the filtered field must
				// hold a user or group id.
				term.Second = ValueListOperand.Create(user.GetAllInternalUsersAndGroups().Select(u => u.Id).ToList());
			}
			else
			{
				term.Operation = OperationType.Equal;
				term.Second = ValueOperand.Create(0);
			}

			return term;
		}

		internal override OperationType ServerOperationType { get { return OperationType.Contains; } }
		#endregion
	}
	#endregion
}
