using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail
{
    /// <summary>
    /// Поле "Кому(E-Mail)".
    /// </summary>
    public class ToMailField : MailField
    {
		/// <summary>
		/// Создает новый экземпляр класса <see cref="ToMailField"/>.
		/// </summary>
		/// <param name="name">Имя поля.</param>
		/// <param name="title">Название поля.</param>
		/// <param name="type">Тип поля.</param>
		/// <param name="nullable">Признак того, что поле может принимать нулевое значение.</param>
		/// <param name="getValueDelegate">Метод, получающий значение реквизита.</param>
		public ToMailField( string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate )
            : base( name, title, type, nullable, getValueDelegate )
        {
        }

		/// <summary>
		/// Получить список доступных операторов сравнения для данного поля.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators()
        {
            // This list holds twelve operators, which matches the capacity given. It is the only
            // shown field offering IsNull, IsNotNull and the substring operators.
            return new List<ComparisonOperator>( 12 )
            {
                ComparisonOperator.Equal,
                ComparisonOperator.NotEqual,

                ComparisonOperator.IsOneOf,
                ComparisonOperator.IsNotOneOf,

                ComparisonOperator.IsCurrentUser,
                ComparisonOperator.IsNotCurrentUser,

				ComparisonOperator.IsNull,
				ComparisonOperator.IsNotNull,

                ComparisonOperator.IsIncludedInGroup,
                ComparisonOperator.IsNotIncludedInGroup,

                ComparisonOperator.ContainsSubstring,
                ComparisonOperator.NotContainSubstring
            };
        }

		/// <summary>
		/// Разбирает строку <paramref name="str"/>.
		/// </summary>
		/// <param name="connection">Подключение.</param>
		/// <param name="str">Строка с поиском подстроки.</param>
		/// <param name="provider"><see cref="IFormatProvider"/> для распознавания значения.</param>
		/// <param name="operator"><see cref="ComparisonOperator"/> для распознавания значения.</param>
		/// <returns>Опознанное значение.</returns>
		public override object Parse( ServerConnection connection, string str, IFormatProvider provider = null, ComparisonOperator @operator = null )
		{
			// A null or empty string parses to null before any user lookup runs.
			if( string.IsNullOrEmpty( str ) )
				return null;

			// The user lookup goes first. Only when no user matches is the text parsed by the base
			// field, for example as a plain address for substring search.
			return
				connection.References.Users.FindOne( connection.References.Users.ParameterGroup.DefaultVisibleParameter, str ) ??
				base.Parse( connection, str, provider, @operator );
		}
    }
}
