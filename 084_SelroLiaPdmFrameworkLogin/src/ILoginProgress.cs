/*
 * Receives text progress messages reported while a login runs.
 */
namespace SelroLia.PdmFramework.Login
{
    internal interface ILoginProgress
    {
        void Report(string progress);
    }
}
