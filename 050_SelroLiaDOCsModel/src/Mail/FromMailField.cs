using System;
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail
{
    /// <summary>
    /// Поле "От(E-Mail)".
    /// </summary>
    public class FromMailField : MailField
    {
		/// <summary>
		/// Создает новый экземпляр класса <see cref="FromMailField"/>.
		/// </summary>
		/// <param name="name">Имя поля.</param>
		/// <param name="title">Название поля.</param>
		/// <param name="type">Тип поля.</param>
		/// <param name="nullable">Признак того, что поле может принимать нулевое значение.</param>
		/// <param name="getValueDelegate">Метод, получающий значение реквизита.</param>
		public FromMailField( string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate )
            : base( name, title, type, nullable, getValueDelegate )
        {
        }

		/// <summary>
		/// Получить список доступных операторов сравнения для данного поля.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// Unlike the Owner field, this field also offers the IsOwner and IsNotOwner operators.
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,

				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf,

				MailOperator.IsOwner,
				MailOperator.IsNotOwner,

				ComparisonOperator.IsCurrentUser,
				ComparisonOperator.IsNotCurrentUser,

				ComparisonOperator.IsIncludedInGroup,
				ComparisonOperator.IsNotIncludedInGroup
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

			// The string is first looked up as a user by the users' default visible parameter.
			// Only when no user is found does the base field parsing handle it.
			return
				connection.References.Users.FindOne( connection.References.Users.ParameterGroup.DefaultVisibleParameter, str ) ??
				base.Parse( connection, str, provider, @operator );
		}
    }
}
