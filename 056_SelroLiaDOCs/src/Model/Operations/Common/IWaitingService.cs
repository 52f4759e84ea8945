/*
 * Declares step-by-step progress reporting, with an optional description for each step.
 */
namespace SelroLia.DOCs.Model.Operations.Common
{
    public interface IWaitingService
    {
        bool NextStep();

        bool NextStep(string description);
    }
}
