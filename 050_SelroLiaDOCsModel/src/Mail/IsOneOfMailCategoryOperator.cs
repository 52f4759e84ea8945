using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using Strings = SelroLia.DOCs.Resources.Strings;
using TermGroupItem = SelroLia.DOCs.Data.Search.TermGroupItem;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Оператор получает список категорий писем и проверяет, что каждая категория этого списка входит в сравниваемый список.
	/// </summary>
	public class IsOneOfMailCategoryOperator : CustomComparisonOperator
	{
		/// <summary>
		/// Создает новый экземпляр класса <see cref="IsOneOfMailCategoryOperator"/>.
		/// </summary>
		public IsOneOfMailCategoryOperator()
		{
		}

		/// <summary>
		/// Возвращает признак наличия требования "второй операнд должен быть списком значений".
		/// </summary>
		public override bool RequireValueList => true;

		/// <summary>
		/// On the server this operator is sent as the generic IsOneOf operation, not as a
		/// category-specific one.
		/// </summary>
		internal override OperationType ServerOperationType => OperationType.IsOneOf;

		/// <summary>
		/// Builds the server term. The second operand is set only when the value converts to a
		/// value list or to a List&lt;object&gt;; any other value leaves it unset.
		/// </summary>
		internal override TermGroupItem GetServerItem( Term source, MacroContext formulaContext )
		{
			var sourceValue = source.GetValueForSearch( formulaContext );
			var serverValue = source.GetServerTermValue( sourceValue );

			SearchTerm result = source.CreateSearchTerm();
			result.Operation = ServerOperationType;

			// A ready value list is used as is. A plain List<object> is converted to a typed list
			// first, using the element type taken from the source value.
			if( serverValue is ValueListOperand listOperand )
				result.Second = listOperand;
			else if( serverValue is List<object> collection )
				result.Second = ValueListOperand.Create( collection.CastListTypeOrNull( GetDefaultListType( sourceValue ) ) );

			return result;
		}

		/// <summary>
		/// Picks the element type for the server list: the generic argument of the source value's
		/// type, or int when there is none, when it is object, or when the source value is null.
		/// </summary>
		private static Type GetDefaultListType( object sourceValue )
		{
			var result = sourceValue?.GetType().GetGenericArgumentType();
			if( result != null && result != typeof( object ) )
				return result;

			return typeof( int ); // тип для пустого списка
		}

		/// <summary>
		/// Возвращает строковое представление оператора.
		/// </summary>
		public override string ToString()
		{
			return Strings.Texts.IsOneOf;
		}

		/// <summary>
		/// Сравнивает два объекта.
		/// Возвращает <b>true</b>, если условие выполнено; иначе <b>false</b>.
		/// </summary>
		/// <param name="firstOperand">Первый операнд.</param>
		/// <param name="secondOperand">Второй операнд.</param>
		public override bool Compare(object firstOperand, object secondOperand)
		{
			// Only a MailCategoryCollection on the left can match. Any other first operand gives
			// false.
			if( firstOperand is MailCategoryCollection companyProducts )
			{
				List<MailCategory> list = new List<MailCategory>(1);

				// The right side can be a sequence, from which only MailCategory items are kept,
				// or a single category. Anything else leaves the list empty.
				if( secondOperand is IEnumerable )
					list = ( (IEnumerable)secondOperand ).OfType<MailCategory>().ToList();
				else if( secondOperand is MailCategory )
					list.Add( (MailCategory)secondOperand );

				// An empty left collection matches only an empty right list. For example, {}
				// against {} is true, and {} against {A} is false.
				if( companyProducts.Count == 0 )
					return ( list.Count == 0 );

				// Every left category must be found in the right list by Guid. For example, {A}
				// against {A,B} is true, and {A,C} against {A,B} is false.
				foreach( MailCategory category in companyProducts )
				{
					if( !list.Any( c => c.Guid == category.Guid ) )
						return false;
				}

				return true;
			}

			return false;
		}
	}
}
