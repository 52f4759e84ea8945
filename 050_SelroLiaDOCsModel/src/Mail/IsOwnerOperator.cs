using System;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using Strings = SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Оператор получает список владельцев и проверяет, что сохраненный владелец входит в полученный список.
	/// </summary>
	public class IsOwnerOperator : CustomComparisonOperator
	{
		/// <summary>
		/// Создает новый экземпляр класса <see cref="IsOwnerOperator"/>.
		/// </summary>
		public IsOwnerOperator()
		{
		}

		/// <summary>
		/// Matching in memory against a known owner id. A User is matched by its system Id, a
		/// MailUser by UserId, and anything else never matches.
		/// </summary>
		internal virtual bool Compare( object firstOperand, object secondOperand, int ownerId )
        {
			if( firstOperand is User user )
				return user.SystemFields.Id == ownerId;
			else if( firstOperand is MailUser mailUser )
				return mailUser.UserId == ownerId;
			return false;
		}

		/// <summary>
		/// Сравнивает два объекта.
		/// </summary>
		/// <param name="firstOperand">Первый операнд.</param>
		/// <param name="secondOperand">Второй операнд.</param>
		/// <returns>
		/// Признак того, что оператор возвращает истину, если его сравнение истинно.
		/// </returns>
		public override bool Compare( object firstOperand, object secondOperand )
		{
			// The two-operand form always throws; owner matching needs the overload that takes an
			// owner id.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Признак того, что оператор поддерживает свой второй операнд.
		/// </summary>
		public override bool SupportsSecondOperand => false;

		/// <summary>
		/// Возвращает строковое представление оператора.
		/// </summary>
		public override string ToString()
        {
            return Strings.Texts.OwnerText;
        }

		/// <summary>
		/// The id sent depends on the field: the Client system parameter gets the client view's Id,
		/// and other fields get its UserId.
		/// </summary>
		internal override TermGroupItem GetServerItem( Search.Term source, MacroContext formulaContext )
		{
			SearchTerm searchTerm = source.CreateSearchTerm();
			searchTerm.Operation = ServerOperationType;
			// The cast assumes the term's first operand is a SearchField.
			int ownerId =
				( searchTerm.First as SearchField ).ParameterId == -(int)Structure.SystemParameterType.ClientView
				? source.Owner.Filter.Connection.ClientView.Id
				: source.Owner.Filter.Connection.ClientView.UserId;
			searchTerm.Second = ValueOperand.Create( ownerId );

			return searchTerm;
		}

		internal override OperationType ServerOperationType
		{
			get
			{
				return OperationType.Equal;
			}
		}
    }
}
