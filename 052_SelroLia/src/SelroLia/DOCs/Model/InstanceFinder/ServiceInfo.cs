using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.InstanceFinder
{
    /// <summary>
    /// A Windows service (or a process without one) as the instance finder shows it: name, state,
    /// process id and executable. Services are read from WMI (Win32_Service); between
    /// <see cref="BeginSnapshot"/> and <see cref="EndSnapshot"/> one reading serves every lookup.
    /// Where WMI cannot be read, no service is known.
    /// </summary>
    public class ServiceInfo
    {
        private class ServiceRecord
        {
            public string Name;
            public string State;
            public int ProcessId;
            public string PathName;
        }

        private static List<ServiceRecord> _snapshot;
        private string _exeVersion;
        private bool _exeVersionRead;

        /// <summary>
        /// The service's name; null when no such service is installed or for a bare process.
        /// </summary>
        public string ServiceName { get; }

        public ServiceState State { get; }

        /// <summary>
        /// Id of the running process; 0 when it is not running.
        /// </summary>
        public int Pid { get; }

        /// <summary>
        /// Full path of the executable, without quotes and arguments.
        /// </summary>
        public string ServiceExePath { get; }

        /// <summary>
        /// File version of the executable; null when it is unknown.
        /// </summary>
        public string ExeVersion
        {
            get
            {
                if (!_exeVersionRead)
                {
                    _exeVersionRead = true;
                    if (ServiceExePath.IsNotNullOrEmpty() && File.Exists(ServiceExePath))
                        _exeVersion = FileVersionInfo.GetVersionInfo(ServiceExePath).FileVersion;
                }
                return _exeVersion;
            }
        }

        public ServiceInfo(string serviceName)
        {
            var record = serviceName == null ? null : GetServices().FirstOrDefault(x => string.Equals(x.Name, serviceName, StringComparison.OrdinalIgnoreCase));
            if (record == null)
                return;

            ServiceName = record.Name;
            State = ParseState(record.State);
            Pid = record.ProcessId;
            ServiceExePath = GetExePath(record.PathName);
        }

        /// <summary>
        /// A running process that no service stands behind.
        /// </summary>
        public ServiceInfo(Process process)
        {
            Pid = process.Id;
            State = ServiceState.Running;
            try
            {
                ServiceExePath = process.MainModule?.FileName;
            }
            catch (Exception)
            {
                // Access to another user's process may be refused; the path stays unknown.
            }
        }

        /// <summary>
        /// Names of the services that depend on this one (<paramref name="dependent"/> true) or that
        /// this one depends on.
        /// </summary>
        public IEnumerable<string> GetLinkedServices(bool dependent)
        {
            if (ServiceName == null)
                return Enumerable.Empty<string>();
            try
            {
                using (var controller = new ServiceController(ServiceName))
                    return (dependent ? controller.DependentServices : controller.ServicesDependedOn).Select(x => x.ServiceName).ToArray();
            }
            catch (Exception)
            {
                return Enumerable.Empty<string>();
            }
        }

        public static IEnumerable<ServiceInfo> FindServices(Func<ServiceInfo, bool> predicate) =>
            GetServices().Select(x => new ServiceInfo(x.Name)).Where(predicate).ToArray();

        /// <summary>
        /// The service whose process has the id; null when none has.
        /// </summary>
        public static ServiceInfo GetServiceInfoFromPid(int pid)
        {
            var record = GetServices().FirstOrDefault(x => x.ProcessId == pid && pid != 0);
            return record == null ? null : new ServiceInfo(record.Name);
        }

        internal static void BeginSnapshot() => _snapshot = ReadServices();

        internal static void EndSnapshot() => _snapshot = null;

        private static List<ServiceRecord> GetServices() => _snapshot ?? ReadServices();

        private static List<ServiceRecord> ReadServices()
        {
            var result = new List<ServiceRecord>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name, State, ProcessId, PathName FROM Win32_Service"))
                using (var services = searcher.Get())
                {
                    foreach (var service in services)
                    {
                        using (service)
                        {
                            result.Add(new ServiceRecord
                            {
                                Name = service["Name"]?.ToString(),
                                State = service["State"]?.ToString(),
                                ProcessId = Convert.ToInt32(service["ProcessId"] ?? 0),
                                PathName = service["PathName"]?.ToString(),
                            });
                        }
                    }
                }
            }
            catch (Exception)
            {
                // No WMI here (or no access to it): no services are known.
            }
            return result;
        }

        /// <summary>
        /// WMI states are "Running", "Start Pending" and so on.
        /// </summary>
        private static ServiceState ParseState(string state) =>
            state != null && Enum.TryParse(state.Replace(" ", string.Empty), true, out ServiceState result) ? result : ServiceState.None;

        /// <summary>
        /// The executable of a service command line: "\"C:\\A B\\s.exe\" -arg" gives "C:\\A B\\s.exe".
        /// </summary>
        private static string GetExePath(string pathName)
        {
            if (string.IsNullOrEmpty(pathName))
                return null;
            pathName = pathName.Trim();
            if (pathName.StartsWith("\""))
            {
                var end = pathName.IndexOf('"', 1);
                return end < 0 ? pathName.Substring(1) : pathName.Substring(1, end - 1);
            }
            var exe = pathName.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            return exe < 0 ? pathName.Split(' ')[0] : pathName.Substring(0, exe + 4);
        }
    }
}
