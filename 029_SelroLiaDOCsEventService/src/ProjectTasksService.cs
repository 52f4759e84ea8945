/*
 * Periodically scans project tasks and, for each planned task marked for automatic messaging whose
 * start date has arrived, sends a mail task to the task's owner and then starts the task.
 * WorkerThread connects, checks that the projects reference exists, runs CreateProjectTasks, then
 * waits DelayMinutes on _stopEvent before the next pass. StopWorkerThread sets _stopped and
 * signals _stopEvent, so both the wait and an ongoing scan end early. CreateTaskMessage attaches
 * the task and its nearest enclosing project to the mail, records the mail's guid on the task,
 * sends it, then starts and checks in the task.
 */
using System;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Projects.Objects.Mail;
using SelroLia.DOCs.Projects.Objects.Mail.Data;

namespace SelroLia.DOCs.EventService
{
    internal class ProjectTasksService : TaskService, IDisposable
    {
        /// <summary>
        /// Manual-reset, so once set it stays signalled and every later WaitOne returns true at
        /// once, ending the loop.
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new(false);
        private bool _stopped;

        static ProjectTasksService()
        {
            // The static constructor runs before the first instance is created, so
            // ProjectMailTaskData is registered once before any mail task is built.
            XmlSerializerManager.RegisterTypes(
            [
                typeof(ProjectMailTaskData)
            ]);
        }

        public ProjectTasksService(EventServerService owner)
            : base(owner)
        {
        }

        public override void WorkerThread()
        {
            // Clears a signal left by an earlier stop so a restarted worker waits its full delay
            // again.
            _stopEvent.Reset();
            do
            {
                try
                {
                    if (Connect())
                    {
                        ReferenceInfo projectReference = ServerGateway.Connection.ReferenceCatalog.Find(SpecialReference.Projects);
                        // Returning here leaves the whole worker loop, not just this pass.
                        if (projectReference == null)
                            return;

                        CreateProjectTasks();
                    }
                }
                catch (Exception exc)
                {
                    // Failures are logged and the loop carries on after the usual delay.
                    EventServerService.NLog.Info(exc, exc.Message);
                }
            } while (!_stopEvent.WaitOne(TimeSpan.FromMinutes(EventServerService.Config.DelayMinutes)));
        }

        public override void StopWorkerThread()
        {
            // CreateProjectTasks checks this flag before each task, so a long scan stops between
            // tasks.
            _stopped = true;
            _stopEvent.Set();
        }

        private void CreateProjectTasks()
        {
            ProductConfiguration.SetCurrentThreadCulture();

            var projectReference = new ProjectReference(ServerGateway.Connection);

            using (Filter filter = new(projectReference.ParameterGroup.ReferenceInfo))
            {
                filter.Terms.AddTerm(projectReference.ParameterGroup.ClassParameterInfo, ComparisonOperator.IsInheritFrom, projectReference.Classes.BaseTask);
                foreach (ReferenceObject referenceObject in projectReference.Find(filter))
                {
                    if (_stopped)
                        return;

                    if (referenceObject is not BaseTaskObject baseTask) continue;
                    // Only tasks still in Plan state and flagged AutoSendMessage qualify.
                    if (baseTask.State != TaskState.Plan || !baseTask.AutoSendMessage)
                        continue;

                    // Only dates are compared: a task starting today at 18:00 qualifies on a 09:00
                    // pass, while one starting tomorrow waits for a pass after midnight.
                    if (baseTask.StartTime.Date > DateTime.Now.Date)
                        continue;

                    // Each task has its own try, so one failure is logged and the scan moves on to
                    // the next task.
                    try
                    {
                        CreateTaskMessage(baseTask);
                    }
                    catch (Exception e)
                    {
                        EventServerService.NLog.Error(e, e.Message);
                    }
                }
            }
        }

        private static void CreateTaskMessage(BaseTaskObject baseTask)
        {
            ProjectMailTask mailTask = null;
            // When the owner is not a User, no mail is built, but the task is still started and
            // checked in below.
            if (baseTask.Owner is User userTaskExecutor)
            {
                mailTask ??= new ProjectMailTask(ServerGateway.Connection);

                ReferenceObject projectObject = baseTask;
                // Walks up the parents until a ProjectObject is found; if none is found,
                // projectObject ends as null.
                while (projectObject != null && projectObject is not ProjectObject)
                    projectObject = projectObject.Parent;

                // The project is attached only when it differs from the task, so a task that is
                // itself a project gets a single attachment.
                if (projectObject != null && projectObject != baseTask)
                    mailTask.Attachments.Add(new ObjectAttachment(projectObject));

                mailTask.Attachments.Add(new ObjectAttachment(baseTask));

                mailTask.Executors.Add(new MailTaskExecutor(userTaskExecutor));
                mailTask.Responsible = userTaskExecutor;
                mailTask.StartDate = baseTask.StartTime;
                mailTask.EndDate = baseTask.EndTime;

                if (baseTask is ProjectObject)
                {
                    mailTask.Subject = string.Format(Properties.Resources.ProjectTaskSubject, ((ProjectReferenceObject)baseTask).Name);
                    mailTask.Body = string.Format(Properties.Resources.ProjectTaskBody, ((ProjectReferenceObject)baseTask).Name);
                }
                else
                {
                    string projectName = projectObject?.ToString() ?? string.Empty;

                    // With Order "2.1" and name "Design", orderName becomes "2.1. Design"; with an
                    // empty Order it is just "Design".
                    string orderName = string.IsNullOrEmpty(baseTask.Order)
                        ? ((ProjectReferenceObject)baseTask).Name
                        : string.Format("{0}. {1}", baseTask.Order, ((ProjectReferenceObject)baseTask).Name);

                    mailTask.Subject = string.Format(Properties.Resources.ProjectWorkTaskSubject, orderName, projectName);
                    mailTask.Body = string.Format(Properties.Resources.ProjectWorkTaskBody, orderName, projectName);
                }

                mailTask.BodyType = MailBodyType.Text;
                // Falls back to the task itself when it has no enclosing project.
                mailTask.Project = projectObject as ProjectReferenceObject ?? baseTask;

                // The guid is stored on the task before Send.
                baseTask.SetStartMailTask(mailTask.Guid);

                mailTask.Send();
            }

            baseTask.StartTask();
            Model.Desktop.Desktop.CheckIn(baseTask, Properties.Resources.AutoStart, false);
        }

        public void Dispose()
        {
            _stopEvent?.Dispose();
        }
    }
}
