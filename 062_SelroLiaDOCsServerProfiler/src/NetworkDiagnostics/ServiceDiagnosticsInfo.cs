/*
 * Exposes one service's name, liveness and address read-only by forwarding to the wrapped data
 * object, and builds a one-line display string from them.
 */
using System;
using System.Collections.Concurrent;
using SelroLia.DOCs.Data.NetworkDiagnostics;

namespace SelroLia.DOCs.Server.Profiler.NetworkDiagnostics
{
    public sealed class ServiceDiagnosticsInfo
    {
        private readonly Data.NetworkDiagnostics.ServiceDiagnosticsInfo _diagnosticsInfo;

        internal ServiceDiagnosticsInfo(Data.NetworkDiagnostics.ServiceDiagnosticsInfo diagnosticsInfo)
        {
            // Because null is rejected here, every property can read the wrapped object directly,
            // and a null element in DiagnosticsResult's input throws during conversion.
            _diagnosticsInfo = diagnosticsInfo ?? throw new ArgumentNullException(nameof(diagnosticsInfo));
        }

        public string Name => _diagnosticsInfo.Name;
        public bool IsAlive => _diagnosticsInfo.IsAlive;
        public string Address => _diagnosticsInfo.Address;

        public override string ToString()
        {
            var msg = $"{Name} IsAlive:{IsAlive}";
            if (!string.IsNullOrEmpty(Address))
                msg += $" [{Address}]";
            return msg;
        }
    }
}
