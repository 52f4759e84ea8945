namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Получает значение поля письма
	/// </summary>
	/// <param name="item"> Письмо </param>
	/// <param name="value"> Полученное значение </param>
	/// <returns> Истина, если значение получено </returns>
	public delegate bool GetMailFieldValueDelegate(MailItem item, out object value);
}
