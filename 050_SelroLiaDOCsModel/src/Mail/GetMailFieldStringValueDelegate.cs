namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Получает строковое значение поля письма
	/// </summary>
	/// <param name="item"> Письмо </param>
	/// <param name="value"> Полученное значение </param>
	/// <returns> Истина, если значение получено </returns>
	public delegate bool GetMailFieldStringValueDelegate(MailItem item, out string value);
}
