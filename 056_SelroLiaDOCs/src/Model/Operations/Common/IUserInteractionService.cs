/*
 * Declares the dialogs that operation logic uses to inform or question the user; questions and
 * warnings return the answer as a UserChoice.
 */
namespace SelroLia.DOCs.Model.Operations.Common
{
    public interface IUserInteractionService
    {
        void ShowMessage(string message, string caption);

        UserChoice ShowQuestion(string question, bool showCancel = false);

        UserChoice ShowQuestion(string question, string defaultActionId, bool showCancel = false);

        UserChoice ShowWarning(string warning);

        void ShowErrorMessage(System.Exception e, string messageType);
    }
}
