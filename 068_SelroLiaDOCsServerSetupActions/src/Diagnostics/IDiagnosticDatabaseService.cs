/*
 * Declares a single parameterless call that runs a database diagnostic and returns nothing.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Diagnostics
{
    public interface IDiagnosticDatabaseService
    {
        void RunDatabaseDiagnostic();
    }
}
