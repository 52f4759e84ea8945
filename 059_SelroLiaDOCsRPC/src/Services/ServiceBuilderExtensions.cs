/*
 * Shortcuts that build a server host for the settings' communication mode through
 * ServiceManager.Create, start it and return the running host.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.RPC.Services
{
    public static class ServiceBuilderExtensions
    {
        public static ServerContainment Run(this ServerSettings settings)
        {
            var host = ServiceManager.Create(settings);
            host.Start();
            return host;
        }

        public static ServerContainment Run(this ServerSettings settings, Action<string> logMethod)
        {
            if (logMethod == null) throw new ArgumentNullException(nameof(logMethod));
            var host = ServiceManager.Create(settings);
            // The logger is attached before Start so that start-up output reaches it; if Start
            // throws, the exception propagates and the started line is not logged.
            host.AddLogger(logMethod);
            logMethod?.Invoke("Service starting");
            host.Start();
            var mode = settings.Communication;
            var title = $"Service started on {mode.EnumToString()}";
            logMethod?.Invoke(title);
            return host;
        }
    }
}
