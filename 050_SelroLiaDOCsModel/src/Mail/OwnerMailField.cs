using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail
{
    /// <summary>
    /// Поле "Владелец почтового элемента".
    /// </summary>
    public class OwnerMailField : MailField
    {
		/// <summary>
		/// Создает новый экземпляр класса <see cref="OwnerMailField"/>.
		/// </summary>
		/// <param name="name">Имя поля.</param>
		/// <param name="title">Название поля.</param>
		/// <param name="type">Тип поля.</param>
		/// <param name="nullable">Признак того, что поле может принимать нулевое значение.</param>
		/// <param name="getValueDelegate">Метод, получающий значение реквизита.</param>
		public OwnerMailField( string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate )
            : base( name, title, type, nullable, getValueDelegate )
        {
        }

		/// <summary>
		/// Получить список доступных операторов сравнения для данного поля.
		/// </summary>
		public override List<ComparisonOperator> GetComparisonOperators()
		{
			// Owner fields offer no IsOwner or IsNotOwner operators; those appear on the From
			// field's list instead.
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
                ComparisonOperator.NotEqual,

                ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf,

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
			// Unlike the From and To fields, this Parse has no early return for an empty string.
			// The user lookup always runs first, and base parsing is used only when it finds
			// nothing.
			return
				connection.References.Users.FindOne( connection.References.Users.ParameterGroup.DefaultVisibleParameter, str ) ??
				base.Parse( connection, str, provider, @operator );
		}
    }
}
