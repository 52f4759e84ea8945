/*
 * Generates numeric ids and aliases, optionally from a start alias or a template; ResetUniqueId
 * restarts the counter at 1 unless told otherwise, and owners link namings together.
 */
namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Формирование уникальных идентификаторов и псевдонимов
    /// </summary>
    public interface IUniqueNaming
    {
        long GenerateUniqueId();

        string GenerateUniqueAlias(string startAlias = "");

        string GetAliasByTemplate(string aliasTemplate);

        void ResetUniqueId(long toValue = 1L);

        IUniqueNaming NamingOwner { get; set; }

        IUniqueNaming NamingTopOwner { get; }
    }
}
