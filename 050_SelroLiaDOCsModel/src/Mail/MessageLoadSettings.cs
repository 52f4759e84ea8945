/*
 * Extends mail load settings with a LoadCopyUsers switch for loading messages.
 */
namespace SelroLia.DOCs.Model.Mail
{
	public class MessageLoadSettings : MailLoadSettings
	{
		public bool LoadCopyUsers { get; set; }
	}
}
