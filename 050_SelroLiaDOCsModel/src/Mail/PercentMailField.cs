using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail
{
    /// <summary>
    /// Поле почтового сообщения "Процент выполнения".
    /// </summary>
    public class PercentMailField : MailTaskField
    {
        /// <summary>
        /// Создает новый экземпляр класса <see cref="PercentMailField"/>.
        /// </summary>
        /// <param name="name">Имя поля.</param>
        /// <param name="title">Название поля.</param>
        /// <param name="type">Тип поля.</param>
        /// <param name="nullable">Признак того, что поле может принимать нулевое значение.</param>
        /// <param name="getValueDelegate">Метод, получающий значение реквизита.</param>
        public PercentMailField( string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate )
            : base( name, title, type, nullable, getValueDelegate )
        {
        }

        /// <summary>
        /// Получить список доступных операторов сравнения для данного поля.
        /// </summary>
        public override List<ComparisonOperator> GetComparisonOperators()
        {
            // Percent values are numeric, so ordering operators are offered. Group, user and
            // substring operators are not.
            return new List<ComparisonOperator>
            {
                ComparisonOperator.Equal,
                ComparisonOperator.NotEqual,

                ComparisonOperator.IsOneOf,
                ComparisonOperator.IsNotOneOf,

                ComparisonOperator.GreaterThan,
                ComparisonOperator.GreaterThanOrEqual,

                ComparisonOperator.LessThan,
                ComparisonOperator.LessThanOrEqual
            };
        }
    }
}
