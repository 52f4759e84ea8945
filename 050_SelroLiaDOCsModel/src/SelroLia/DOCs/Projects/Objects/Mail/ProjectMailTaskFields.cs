/*
 * Declares three mail-field descriptors, for project, responsible and copy-to, that expose a
 * project mail task's extra data as text. Each is hidden in the editor. Each getter returns the
 * value's string form, or null when the item is not a ProjectMailTask or the value is absent. All
 * three getters report success even then.
 */
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Projects.Objects.Mail
{
	public abstract class ProjectMailTaskFields : MailTaskFields
	{
		#region Fields

		public static readonly MailField Project = new MailTaskField("ProjectMailTask.Fields.Project",
			Texts.ProjectMailTaskProjectField, ParameterType.NVarChar, false, TryGetProject) { VisibleInEditor = false };

		public static readonly MailField Responsible = new MailTaskField("ProjectMailTask.Fields.Responsible",
			Texts.ProjectMailTaskResponsibleField, ParameterType.NVarChar, false, TryGetResponsible) { VisibleInEditor = false };

		public static readonly MailField CopyTo = new MailTaskField("ProjectMailTask.Fields.CopyTo",
			Texts.ProjectMailTaskCopyToField, ParameterType.NVarChar, false, TryGetCopyTo) { VisibleInEditor = false };

		#endregion

		private static bool TryGetProject(MailItem item, out object value)
		{
			var task = item as ProjectMailTask;
			value = task?.Data.Project != null ? task.Data.Project.ToString() : null;
			return true;
		}

		private static bool TryGetResponsible(MailItem item, out object value)
		{
			var task = item as ProjectMailTask;
			value = task?.Data.Responsible != null ? task.Data.Responsible.ToString() : null;
			return true;
		}

		private static bool TryGetCopyTo(MailItem item, out object value)
		{
			var task = item as ProjectMailTask;
			if (task != null)
			{
				var users = task.Data.GetCopyTo();
				// Users are joined with "; ", for example "A; B"; an empty list gives null.
				value = users.Length > 0 ? string.Join<SelroLia.DOCs.Model.References.Users.User>("; ", users) : null;
			}
			else
				value = null;
			
			return true;
		}
	}
}
