/*
 * Builds a plain-text mail task for a project element whose subject and body are the same message,
 * dated to the element's start and end and given at most one executor.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Mail
{
    public static class ProjectManagementMailTaskFactory
    {
        public static ProjectManagementMailTask Create(ProjectElement element, User answerable = null)
        {
            var message = Resources.ProjectManagement.Messages.ResponsibleMessageText;

            // A project's end text is formatted with the element alone, and a task's with both the
            // element and its project.
            if (element.Class.IsProject)
                message += string.Format(Resources.ProjectManagement.Messages.ResponsibleMessageTextProjectEnd, element);
            else
                message += string.Format(Resources.ProjectManagement.Messages.ResponsibleMessageTextProjectTaskEnd, element, element.Project);

            var task = new ProjectManagementMailTask(element)
            {
                BodyType = MailBodyType.Text,
                StartDate = element.StartDate,
                EndDate = element.EndDate
            };

            task.Subject = task.Body = message;

            // An explicit user takes precedence over the element's answerable user; with neither,
            // the task has no executor.
            if (answerable != null)
                task.Executors.Add(new MailTaskExecutor(answerable));
            else if (element.Answerable != null)
                task.Executors.Add(new MailTaskExecutor(element.Answerable));

            return task;
        }
    }
}
