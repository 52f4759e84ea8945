using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;

namespace SelroLia.DOCs.Model.Mail
{
    public static class MailExtensions
    {
        /// <summary>
        /// Unknown values throw, so a new server rule type needs a case here and in ToServer.
        /// </summary>
        public static RuleType ToModel(this SelroLia.DOCs.Data.Mail.MailRuleType type)
        {
            switch (type)
            {
                case SelroLia.DOCs.Data.Mail.MailRuleType.Redirect: return RuleType.Redirect;
                case SelroLia.DOCs.Data.Mail.MailRuleType.Sort:     return RuleType.Sort;

                default:
                    throw new NotImplementedException("Unknown Data.Mail.MailRuleType type");
            }
        }

        /// <summary>
        /// Mirror of ToModel; both must cover the same set of rule types.
        /// </summary>
        public static SelroLia.DOCs.Data.Mail.MailRuleType ToServer(this RuleType type)
        {
            switch (type)
            {
                case RuleType.Redirect: return SelroLia.DOCs.Data.Mail.MailRuleType.Redirect;
                case RuleType.Sort:     return SelroLia.DOCs.Data.Mail.MailRuleType.Sort;

                default:
                    throw new NotImplementedException("Unknown RuleType type");
            }
        }

        /// <summary>
        /// Returns the value, or throws <see cref="ArgumentNullException"/> when it is null; lets a
        /// constructor check its argument before the base call reads it.
        /// </summary>
        internal static T CheckNull<T>(this T value)
            where T : class
        {
            return value ?? throw new ArgumentNullException(typeof(T).Name);
        }

        /// <summary>
        /// Runs the action on the value and returns the value, so the call can stand in a chain.
        /// </summary>
        internal static T Call<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }
    }
}
