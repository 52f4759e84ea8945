using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Оператор получает список категорий писем и проверяет, что этот список не равен сравниваемому списку.
	/// </summary>
	public class NotEqualMailCategoryOperator : EqualMailCategoryOperator
	{
		/// <summary>
		/// Создает новый экземпляр класса <see cref="NotEqualMailCategoryOperator"/>.
		/// </summary>
		public NotEqualMailCategoryOperator()
		{
		}

		/// <summary>
        /// Возвращает тип неравенства.
        /// </summary>
        public override ComparisonOperatorType Type => ComparisonOperatorType.NotEqual;

		/// <summary>
		/// On the server this is a plain NotEqual term, while the comparison in memory negates the
		/// base category equality.
		/// </summary>
		internal override OperationType ServerOperationType => OperationType.NotEqual;

		/// <summary>
		/// Возвращает строковое представление оператора.
		/// </summary>
		public override string ToString()
		{
			return "!=";
		}

		/// <summary>
		/// Сравнивает два объекта.
		/// Возвращает <b>true</b>, если условие выполнено; иначе <b>false</b>.
		/// </summary>
		/// <param name="firstOperand">Первый операнд.</param>
		/// <param name="secondOperand">Второй операнд.</param>
		public override bool Compare( object firstOperand, object secondOperand )
		{
			// The result is the inverse of the base check. Operands the base check returns false
			// for therefore give true here.
			return !base.Compare( firstOperand, secondOperand );
		}
	}
}
