// Stand-in for TFTechRepGen (the technology report macros run inside the CAD program): the
// parameters the report generator hands to the macros (the server, the login and the technological
// process), kept in one instance per process (the library shares it across the CAD's macro domains).
using System;

namespace TFTechReportGen
{
    /// <summary>
    /// One instance of <typeparamref name="T"/> for the process.
    /// </summary>
    public static class CrossAppDomainSingleton<T> where T : new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        public static T Instance => _instance.Value;
    }
}

namespace TFTechReportGen.CTFTechReportData
{
    public class CTFTechCommonParameters
    {
        public string defServer;
        public string defUserName;
        public string defPassword;
        public int defTPID;
    }
}
