using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
    public interface IDatabaseConnectionService
    {
        /// <summary>
        /// Opens the database named in the settings and returns its connection data.
        /// </summary>
        DatabaseInfo ConnectToDb(DdoSettings settings);
    }
}
