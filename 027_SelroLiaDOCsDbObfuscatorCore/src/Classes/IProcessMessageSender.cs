/*
 * Declares callbacks that report an action's state (inactive, started, finished, failed), info and
 * success messages, and progress, either as plain text or as step number out of a step count.
 */
namespace SelroLia.DOCs.DbObfuscatorCore.Classes
{
    public interface IProcessMessageSender
    {
        #region Methods
        void SendActionInactiveMessage(string message);
        void SendActionStartedMessage(string message);
        void SendActionFinishedMessage();
        void SendActionFailedMessage();
        void SendInfoMessage(string message);
        void SendSuccessMessage(string message);
        void SendActionProgress(string message);
        void SendActionProgress(int stepNumber, int stepsCount, string message);
        void SendActionProgressComplete();
        #endregion
    }
}
