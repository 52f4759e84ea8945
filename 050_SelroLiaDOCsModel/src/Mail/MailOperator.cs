/*
 * Holds one shared static instance for each of eight operators: owner and not-owner, and the
 * mail-category tests equal, not equal, one of, not one of, contains and not contains.
 */
using Data = SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
    public abstract class MailOperator
    {
        /// <summary>
        /// Protected, so only derived types create instances.
        /// </summary>
        protected MailOperator()
        {
        }

        public static readonly IsOwnerOperator IsOwner = new IsOwnerOperator();

        public static readonly IsNotOwnerOperator IsNotOwner = new IsNotOwnerOperator();

        public static readonly EqualMailCategoryOperator EqualMailCategory = new EqualMailCategoryOperator();

        public static readonly NotEqualMailCategoryOperator NotEqualMailCategory = new NotEqualMailCategoryOperator();

        public static readonly IsOneOfMailCategoryOperator IsOneOfMailCategory = new IsOneOfMailCategoryOperator();

        public static readonly IsNotOneOfMailCategoryOperator IsNotOneOfMailCategory = new IsNotOneOfMailCategoryOperator();

        public static readonly ContainsMailCategoryOperator ContainsMailCategory = new ContainsMailCategoryOperator();

        public static readonly NotContainsMailCategoryOperator NotContainsMailCategory = new NotContainsMailCategoryOperator();
    }
}
