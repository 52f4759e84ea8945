/*
 * Wraps a database client method session for mail operations: the base class receives the
 * operation name with the "Mail." prefix, while Method keeps the bare name from the call context.
 */
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Server;

internal class MailDatabaseClientMethodSession : DatabaseClientMethodSession
{
    /// <summary>
    /// Joined in front of the operation name, so an operation named Send reaches the base class as
    /// "Mail.Send".
    /// </summary>
    private const string Preffix = "Mail.";
    
    #region Конструкторы

    /// <summary>
    /// Used when there is no client session data; the base receives null in its place.
    /// </summary>
    public MailDatabaseClientMethodSession(ServerCallContext context)
        : base(null, string.Concat(Preffix, context.OperationName), context.GetOperationParameters())
    {
        Method = context.OperationName;
    }

    public MailDatabaseClientMethodSession(ClientSessionData sessionData, ServerCallContext context)
        : base(sessionData, string.Concat(Preffix, context.OperationName), context.GetOperationParameters())
    {
        Method = context.OperationName;
    }

    #endregion

    /// <summary>
    /// Unprefixed operation name, unlike the name given to the base class.
    /// </summary>
    public string Method { get; }
}
