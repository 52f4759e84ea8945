/*
 * Converts a data-layer diagnostics result into profiler-facing objects, turning each data service
 * entry into a profiler ServiceDiagnosticsInfo.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using SelroLia.DOCs.Data.NetworkDiagnostics;

namespace SelroLia.DOCs.Server.Profiler.NetworkDiagnostics
{
    public sealed class DiagnosticsResult
    {
        internal DiagnosticsResult(Data.NetworkDiagnostics.DiagnosticsResult diagnosticsResult)
        {
            // A null input gives an empty array, so Services can be enumerated without a null
            // check.
            Services = 
                diagnosticsResult?.Services.Select(s => new ServiceDiagnosticsInfo(s)).ToArray() 
                ?? Array.Empty<ServiceDiagnosticsInfo>();
        }

        public ServiceDiagnosticsInfo[] Services { get; }
    }
}
