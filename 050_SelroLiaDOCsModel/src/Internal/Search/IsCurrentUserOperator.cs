/*
 * Matches terms whose user operand is the current user of the connection, and it takes no second
 * operand. Compare checks a User, a MailUser or a collection of them locally. GetServerItem turns
 * the term into an Equal comparison against an id taken from the filter's connection.
 */
using System.Collections;
using System.Linq;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Internal.Search
{
	class IsCurrentUserOperator : ComparisonOperator
	{
		#region Constructors

		public IsCurrentUserOperator()
		{
		}

		#endregion

		#region Public Properties

		public override ComparisonOperatorType Type => ComparisonOperatorType.IsCurrentUser;

		#endregion

		#region Base Members

		public override bool Compare(object firstOperand, object secondOperand)
		{
			if (firstOperand is User user)
				return user.IsCurrent;

			// A mail user matches when its UserId equals the UserId of its own connection's client
			// view.
			if (firstOperand is MailUser mailUser)
				return mailUser.UserId == mailUser.Connection.ClientView.UserId;

			// A collection matches if any User or MailUser in it is current. Other element types
			// are ignored, and any other operand gives false.
			if (firstOperand is IEnumerable list)
				return list
					.OfType<User>()
					.Any(user1 => user1.IsCurrent) ||
					list
					.OfType<MailUser>()
					.Any(mailUser1 => mailUser1.UserId == mailUser1.Connection.ClientView.UserId);

			return false;
		}

		public override bool SupportsSecondOperand
		{
			get { return false; }
		}

		public override string ToString()
		{
			return Texts.CurrentUserText;
		}

		internal override TermGroupItem GetServerItem(Term source, MacroContext formulaContext)
		{
			var st = source.CreateSearchTerm();
			st.Operation = ServerOperationType;

			// Mail fields always compare with ClientView.UserId. Other fields use ClientView.Id
			// when ParameterId is -5, and ClientView.UserId otherwise.
			if (st.First is MailSearchField)
			{
				st.Second = ValueOperand.Create(source.Owner.Filter.Connection.ClientView.UserId);
			}
			else
			{
				int value = ((SearchField) st.First).ParameterId == -5
					? source.Owner.Filter.Connection.ClientView.Id
					: source.Owner.Filter.Connection.ClientView.UserId;

				st.Second = ValueOperand.Create(value);
			}

			return st;
		}

		internal override OperationType ServerOperationType => OperationType.Equal;

		#endregion
	}
}
