/*
 * Callback that receives the mail folder that was added.
 */
namespace SelroLia.DOCs.Model.Mail
{
	public delegate void MailFolderAddedHandler(MailFolder folder);
}
