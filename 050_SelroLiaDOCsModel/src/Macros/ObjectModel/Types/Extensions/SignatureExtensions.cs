/*
 * Returns a signature's user through the English or Russian member, chosen by
 * AccessorManager.Culture on each call.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    static internal class SignatureExtensions
    {
        public static ObjectAccessor GetUser(this SignatureAccessor signature)
        {
            if (AccessorManager.Culture == Language.EN)
            {
                return signature.User;
            }
            return signature.Пользователь;
        }
    }
}
