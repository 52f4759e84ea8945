/*
 * Query items that write initialization text from a gateway and a QueryContext.
 */
namespace SelroLia.DOCs.Database.Interfaces
{
    public interface IInitializedQueryItem
    {
        void BuildInitializeText(DatabaseGateway database, QueryContext context);
    }
}
