/*
 * Registers the two mail search field types as derived classes with Operand. A static flag makes
 * later calls in the same process return without doing anything.
 */
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data.Mail
{
    public sealed class RegisterKnownTypes : IRegisterKnownTypes
    {
        private static bool _isRegistered;

        public void Register()
        {
            if (_isRegistered)
            {
                return;
            }

            _isRegistered = true;
            Operand.RegisterDerivedClass<MailSearchField>();
            Operand.RegisterDerivedClass<ExtendedMailSearchField>();
        }
    }
}
