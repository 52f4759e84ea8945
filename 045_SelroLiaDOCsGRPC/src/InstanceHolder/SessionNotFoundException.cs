/*
 * Exception whose message is always the fixed Key text, which InitializeSession also sends as
 * session-not-found error data.
 */
namespace SelroLia.DOCs.GRPC.InstanceHolder
{
    using System;

    [Serializable]
    public class SessionNotFoundException : Exception
    {
        internal const string Key = "Session not found";

        public SessionNotFoundException() { }
        
        #region Overrides

        public override string Message => Key;

        #endregion
    }
}
