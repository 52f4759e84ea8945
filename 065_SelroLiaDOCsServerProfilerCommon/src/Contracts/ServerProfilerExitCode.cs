/*
 * Process exit codes for the server profiler. Zero means success, small negative values mark setup
 * or service-manager failures, and -252 to -255 mark termination caused by an exception.
 */
namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public enum ServerProfilerExitCode
    {
        OK                              =    0,
        FrameworkNotInstalled           =   -1,
        UnknownServerSetupRunMode       =   -2,
        ServiceManagerError             =   -3,

        ThreadUnhandledException        = -252,
        InvalidOperationException       = -253,
        TimeoutException                = -254,
        UnhandledException              = -255,
    }
}
