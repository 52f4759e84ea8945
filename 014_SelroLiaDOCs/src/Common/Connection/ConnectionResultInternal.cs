using System;
using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.DOCs.Common.Connection
{
    /// <summary>
    /// The outcome of a connect attempt as the login gate sees it: the result kind with its message
    /// and details, and on success the hashed password, the demo and evaluation state, the update
    /// the server offers and whether the password has expired.
    /// </summary>
    internal sealed class ConnectionResultInternal
    {
        public ConnectionResultInternalType Result { get; set; }

        public string Message { get; set; }

        public string Information { get; set; }

        public MD5HashString MD5PasswordString { get; set; }

        public bool IsDemo { get; set; }

        public DateTime? EvaluationTime { get; set; }

        public Version UpdateVersion { get; set; }

        public bool UpdateRequestRequired { get; set; }

        public bool PasswordExpired { get; set; }
    }
}
