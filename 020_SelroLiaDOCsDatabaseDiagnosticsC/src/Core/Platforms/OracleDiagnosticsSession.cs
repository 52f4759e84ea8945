/*
 * Creates diagnostics sessions for an Oracle server. Both constructors are private, so other code
 * gets an instance only through one of the two Create factories, and each factory forwards its
 * arguments unchanged to the matching DatabaseDiagnosticsSession base constructor.
 */
using System.Threading;
using SelroLia.DOCs.DatabaseToolkit;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms
{
    /// <summary>
    /// A session of database diagnostics that a service runs in the Oracle database server.
    /// </summary>
    internal sealed class OracleDiagnosticsSession : DatabaseDiagnosticsSession
    {
        #region Constructors

        /// <summary>
        /// Overload without a token, used by the first Create.
        /// </summary>
        private OracleDiagnosticsSession(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings,
            ILogger logger, IInformer informer) :
            base(databaseInfo, settings, logger, informer)
        {
        }

        /// <summary>
        /// Overload that also hands a CancellationToken to the base session.
        /// </summary>
        private OracleDiagnosticsSession(DatabaseInfo databaseInfo, DatabaseDiagnosticsSessionSettings settings,
            ILogger logger, IInformer informer, CancellationToken cancellationToken) :
            base(databaseInfo, settings, logger, informer, cancellationToken)
        {
        }



        #endregion
        #region Methods

        internal static OracleDiagnosticsSession Create(DatabaseInfo databaseInfo,
            DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer)
        {
            return new OracleDiagnosticsSession(databaseInfo, settings, logger, informer);
        }            

        /// <summary>
        /// Same as the first Create, but it passes the cancellation token through to the session.
        /// </summary>
        internal static OracleDiagnosticsSession Create(DatabaseInfo databaseInfo,
            DatabaseDiagnosticsSessionSettings settings, ILogger logger, IInformer informer,
            CancellationToken cancellationToken)
        {
            return new OracleDiagnosticsSession(databaseInfo, settings, logger, informer, cancellationToken);
        }

        #endregion
    }
}
