using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.Model.Search;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Оператор получает список категорий писем и проверяет, что этот список не содержит хотя бы одной категории из другого списка.
	/// </summary>
	public class NotContainsMailCategoryOperator : ContainsMailCategoryOperator
	{
		/// <summary>
		/// Создает новый экземпляр класса <see cref="NotContainsMailCategoryOperator"/>.
		/// </summary>
		public NotContainsMailCategoryOperator()
		{
		}

		/// <summary>
		/// The server gets its own operation type for this operator instead of a negated Contains
		/// term.
		/// </summary>
		internal override OperationType ServerOperationType => OperationType.NotContainsMailCategory;

		/// <summary>
		/// Возвращает строковое представление оператора.
		/// </summary>
		public override string ToString()
		{
			return Strings.Texts.NotContainsMailCategoryOperationText;
		}

		/// <summary>
		/// Сравнивает два объекта.
		/// Возвращает <b>true</b>, если условие выполнено; иначе <b>false</b>.
		/// </summary>
		/// <param name="firstOperand">Первый операнд.</param>
		/// <param name="secondOperand">Второй операнд.</param>
		public override bool Compare( object firstOperand, object secondOperand )
		{
			// The in-memory result is the exact inverse of the base Contains check, so it also
			// returns true for operands the base rejects.
			return !base.Compare( firstOperand, secondOperand );
		}
	}
}
