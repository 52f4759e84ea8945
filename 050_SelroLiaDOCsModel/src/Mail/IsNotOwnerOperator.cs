using System.Collections.Generic;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using Strings = SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;
using LogicalOperator = SelroLia.DOCs.Data.Search.LogicalOperator;
using TermGroup = SelroLia.DOCs.Data.Search.TermGroup;
using TermGroupItemType = SelroLia.DOCs.Data.Search.TermGroupItemType;

namespace SelroLia.DOCs.Model.Mail
{
    /// <summary>
    /// Оператор получает список владельцев и проверяет, что сохраненный владелец не входит в полученный список.
    /// </summary>
    public class IsNotOwnerOperator : IsOwnerOperator
    {
		/// <summary>
		/// Создает новый экземпляр класса <see cref="IsNotOwnerOperator"/>.
		/// </summary>
		public IsNotOwnerOperator()
        {
        }

		/// <summary>
		/// The result is the inverse of the base check. Operands that are neither User nor MailUser
		/// therefore give true here.
		/// </summary>
		internal override bool Compare( object firstOperand, object secondOperand, int ownerId )
        {
            return !base.Compare( firstOperand, secondOperand, ownerId );
        }

		/// <summary>
		/// Возвращает строковое представление оператора.
		/// </summary>
		public override string ToString()
        {
            return Strings.Texts.NotOwnerText;
        }

		/// <summary>
		/// Sends a two-item Or group: an IsNull term on the same field or the base owner term.
		/// </summary>
		internal override TermGroupItem GetServerItem( Search.Term source, Macros.MacroContext formulaContext )
		{
			TermGroup searchTerm = new TermGroup( TermGroupItemType.Default )
			{
				Operator = LogicalOperator.OR,
				Items = new List<TermGroupItem>( 2 )
			};
			SearchTerm operand = source.CreateSearchTerm();
			operand.Operation = OperationType.Is;
			operand.Second = new ValueOperand();
			searchTerm.Items.Add( operand );
			searchTerm.Items.Add( base.GetServerItem( source, formulaContext ) );

			return searchTerm;
		}

		/// <summary>
		/// This type is given to the base server item, which turns the owner Equal term into
		/// NotEqual.
		/// </summary>
		internal override OperationType ServerOperationType => OperationType.NotEqual;
	}
}
