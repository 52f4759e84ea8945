using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Mail
{
    /// <summary>
    /// Предоставляет доступ к полю <see cref="MailMessage"/>.
    /// </summary>
    public class MailMessageField : MailField
    {
		/// <summary>
		/// Создает новый экземпляр класса <see cref="MailMessageField"/>.
		/// </summary>
		/// <param name="name">Имя поля.</param>
		/// <param name="title">Название поля.</param>
		/// <param name="type">Тип поля.</param>
		/// <param name="nullable">Признак того, что поле может принимать нулевое значение.</param>
		/// <param name="getValueDelegate">Метод, получающий значение реквизита.</param>
		public MailMessageField( string name, string title, ParameterType type, bool nullable, GetMailFieldValueDelegate getValueDelegate )
            : base( name, title, type, nullable, getValueDelegate )
        {
        }

		/// <summary>
		/// Возвращает признак поддержки поля для задач.
		/// </summary>
		public override bool SupportsTasks => false;
    }
}
