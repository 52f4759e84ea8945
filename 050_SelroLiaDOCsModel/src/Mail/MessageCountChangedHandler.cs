/*
 * Callback that receives the folder whose message count changed.
 */
namespace SelroLia.DOCs.Model.Mail
{
	public delegate void MessageCountChangedHandler(MailFolder folder);
}
