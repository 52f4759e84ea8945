/*
 * Decides whether a lock belongs to a given user: locally it compares a client view with a user or
 * another view, and for the server it turns the user into the ids of that user's client views on
 * the filter's connection. A search value that is not a User becomes an equality test against
 * zero.
 */
namespace SelroLia.DOCs.Model.Internal.Search
{
	using System.Linq;
	using System.Collections.Generic;

	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Macros;
	using SelroLia.DOCs.Model.Search;
	using SelroLia.DOCs.Model.References.Users;
	using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

	#region Class IsLockedByUserOperator
	internal class IsLockedByUserOperator : ComparisonOperator
	{
		public IsLockedByUserOperator()
		{
		}

		/// <summary>
		/// Тип оператора сравнения
		/// </summary>
		public override ComparisonOperatorType Type
		{
			get
			{
				return ComparisonOperatorType.IsLockedByUser;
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
			// Two nulls match, and a null first operand matches only a null second operand.
			if (firstOperand == null)
			{
				return secondOperand == null;
			}

			ClientView clientView = firstOperand as ClientView;
			if (clientView == null)
			{
				return false;
			}

			// When both operands are views, they match only if they are the same instance, not
			// merely views of the same user.
			if (secondOperand is ClientView)
			{
				return firstOperand == secondOperand;
			}

			User user = secondOperand as User;
			return user != null && clientView.UserId == user.Id;
		}

		internal override OperationType ServerOperationType { get { throw new System.NotSupportedException(); } }

		/// <summary>
		/// Возвращает отображаемое имя данного оператора.
		/// </summary>
		public override string ToString()
		{
			return Resources.Strings.Texts.ByUser;
		}

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			SearchTerm term = source.CreateSearchTerm();

			// Any value that is not a User, null included, takes the Equal-to-zero branch below.
			User user = source.GetValueForSearch(formulaContext) as User;
			if (user != null)
			{
				ServerConnection connection = source.Owner.Filter.Connection;

				int userId = user.Id;
				// Collects every connection client view whose UserId equals the user's; for
				// example, user 7 with views 3 and 9 gives IsOneOf [3, 9], and a user with no
				// views gives an empty list.
				List<int> clientViewIds = connection.ClientViews
					.Where(cv => cv.UserId == userId)
					.Select(cv => cv.Id)
					.ToList();

				term.Operation = OperationType.IsOneOf;
				term.Second = ValueListOperand.Create(clientViewIds);
			}
			else
			{
				term.Operation = OperationType.Equal;
				term.Second = ValueOperand.Create(0);
			}

			return term;
		}
	}
	#endregion
}
