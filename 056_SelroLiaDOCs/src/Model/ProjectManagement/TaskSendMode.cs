/*
 * Selects how tasks are sent, as mail tasks or as assignments; NotSet is -1.
 */
namespace SelroLia.DOCs.Model.ProjectManagement
{
    public enum TaskSendMode
    {
        NotSet = -1,
        MailTasks = 0,
        Assignments = 1
    }
}
