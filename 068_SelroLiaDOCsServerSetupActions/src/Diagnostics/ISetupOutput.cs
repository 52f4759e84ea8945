/*
 * Declares a sink for setup output that takes one string message per call.
 */
namespace SelroLia.DOCs.ServerSetup.Actions.Diagnostics
{
    public interface ISetupOutput
    {
        void PutMessage(string message);
    }
}
