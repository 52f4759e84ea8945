/*
 * Mail body formats: Text is 0, Html is 1 and Rtf is 2.
 */
namespace SelroLia.DOCs.Model.Mail
{
	public enum MailBodyType
	{
		Text,
		Html,
		Rtf
	}
}
