#if DESKTOP || STANDALONE || NEW_SHELL_EXTENSION
using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal static class ConnectionTimeouts
    {
        public static readonly TimeSpan Login = TimeSpan.FromSeconds(ProductConfiguration.GetSetupDefaultValue("LoginTimeout", 10));
        public static readonly TimeSpan Load = TimeSpan.FromMinutes(15);
        public static readonly TimeSpan Change = TimeSpan.FromMinutes(30);
        public static readonly TimeSpan LongChange = TimeSpan.FromMinutes(45);
        public static readonly TimeSpan Exchange = TimeSpan.FromHours(2);
    }
}
#endif
