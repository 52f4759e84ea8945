/*
 * Console entry point; hands the raw arguments to ServerSetupApplication.Run.
 */
namespace ServerSetup.Console
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            new ServerSetupApplication().Run(args);
        }
    }
}
