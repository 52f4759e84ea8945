/*
 * Builds the no-access message for a project element, wording it for a project, milestone or task,
 * with optional extra text appended.
 */
using System;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.Model.Types;

namespace SelroLia.DOCs.Model.ProjectManagementAccess
{
    public class ProjectManagementAccessTexts
    {
        private static ProjectManagementAccessTexts _instance;
        public static ProjectManagementAccessTexts Instance {
            get {
                // Created on first read and reused afterwards.
                return _instance ?? (_instance = new ProjectManagementAccessTexts());
            }
        }

        public string FormatText(ProjectElement element, ProjectAccesses access, string text = null)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            // A Project is tested first, so its IsMarker value is never read; other elements use
            // milestone wording when IsMarker is true and task wording otherwise.
            string reason = String.Format(Messages.NoAccess, access.GetString(), element is Project ? Texts.OnProject : (element.IsMarker) ? Texts.OnMilestone : Texts.OnTask, element.ToString());

            // Null or empty text yields the bare reason with no trailing space.
            if (String.IsNullOrEmpty(text))
                return reason;

            return reason + " " + text;
        }

    }
}
