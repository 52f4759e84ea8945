/*
 * Plain error record pairing an EmailErrorType with text, without data-contract attributes.
 */
namespace SelroLia.DOCs.Data.Mail
{
    public class EmailError
    {
        public EmailErrorType ErrorType { get; set; }
        public string Text { get; set; }
    }
}
