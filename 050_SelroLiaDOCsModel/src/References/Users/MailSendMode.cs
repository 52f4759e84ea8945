/*
 * Mail delivery mode stored in a byte; Default uses 255, the largest byte value.
 */
namespace SelroLia.DOCs.Model.References.Users
{
    public enum MailSendMode : byte
    {
        Internal = 0,
        EMail = 1,
        All = 2,
        Default = 255
    }
}
