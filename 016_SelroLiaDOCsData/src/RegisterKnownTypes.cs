/*
 * Registers the search operand subclasses with Operand, including the log search field. Only the
 * first call of Register in a process does the work, because a static flag is shared by every
 * instance.
 */
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data
{
    public sealed class RegisterKnownTypes : IRegisterKnownTypes
    {
        private static bool _isRegistered = false;

        public void Register()
        {
            if (_isRegistered)
            {
                return;
            }

            // The flag is set before the registrations run, so a later call skips them even if an
            // earlier call threw partway through.
            _isRegistered = true;
            Operand.RegisterDerivedClass<SearchField>();
            Operand.RegisterDerivedClass<RecursiveSearchField>();
            Operand.RegisterDerivedClass<SourceSearchField>();
            Operand.RegisterDerivedClass<ColumnSearchField>();
            Operand.RegisterDerivedClass<ValueOperand>();
            Operand.RegisterDerivedClass<ValueListOperand>();
            Operand.RegisterDerivedClass<SortField>();

            Operand.RegisterDerivedClass<LogSearchField>();
        }
    }
}
