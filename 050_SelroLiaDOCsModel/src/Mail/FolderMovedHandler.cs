/*
 * Callback that receives the mail folder that was moved.
 */
namespace SelroLia.DOCs.Model.Mail
{
	public delegate void FolderMovedHandler(MailFolder folder);
}
