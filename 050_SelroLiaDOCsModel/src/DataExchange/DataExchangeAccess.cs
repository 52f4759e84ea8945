/*
 * Immutable record of three integer ids (access, user and object), set once by the
 * assembly-internal constructor. ToString joins them with spaces, so ids 4, 9 and 12 give "4 9
 * 12".
 */
namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeAccess
    {
        internal DataExchangeAccess(int accessId, int userId, int objectId)
        {
            AccessId = accessId;
            UserId = userId;
            ObjectId = objectId;
        }

        public int AccessId { get; }

        public int UserId { get; }

        public int ObjectId { get; }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", AccessId, UserId, ObjectId);
        }
    }
}
