/*
 * Declares the three filterable fields of a project management mail task, each read from the task
 * data stored as XML extended data. Each field's XQuery settings name the XML element and
 * attribute holding its Guid so that filtering can run against the stored XML, while its getter
 * delegate supplies the value from a loaded task.
 */
using System.Linq;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Mail
{
	public abstract class ProjectManagementMailTaskFields : MailTaskFields
	{
		/// <summary>
		/// Matched against the ProjectElementGuid attribute written by the task data.
		/// </summary>
		public static readonly MailField ProjectElement = new ProjectElementMailTaskField("ProjectManagementMailTask.Fields.ProjectElement", Resources.ProjectManagement.Texts.MailFieldProjectElement, ParameterType.NVarChar, false, TryGetProject)
		{
			FromExtendedData = true,
			IsXmlDataType = true,
			XQuery_ElementPath = "ProjectManagementMailTaskData",
			XQuery_AttributeName = "ProjectElementGuid",
			XQuery_FieldType = "nvarchar(50)",
		};

		public static readonly MailField Responsible = new ResponsibleMailTaskField("ProjectManagementMailTask.Fields.Responsible", Resources.ProjectManagement.Texts.MailFieldResponsible, ParameterType.NVarChar, false, TryGetResponsible)
		{
			FromExtendedData = true,
			IsXmlDataType = true,
			XQuery_ElementPath = "ProjectManagementMailTaskData",
			XQuery_AttributeName = "ResponsibleGuid",
			XQuery_FieldType = "nvarchar(50)",
		};

		/// <summary>
		/// The path points at the guid items under CopyTo, the shape in which the Guid list is
		/// serialized, so no attribute name is needed.
		/// </summary>
		public static readonly MailField CopyTo = new CopyToMailTaskField("ProjectManagementMailTask.Fields.CopyTo", Resources.ProjectManagement.Texts.MailFieldCopyTo, ParameterType.NVarChar, false, TryGetCopyTo)
		{
			FromExtendedData = true,
			IsXmlDataType = true,
			XQuery_ElementPath = "ProjectManagementMailTaskData/CopyTo/guid",
			XQuery_AttributeName = "",
			XQuery_FieldType = "nvarchar(50)",
		};

		/// <summary>
		/// Yields the element object itself, while Responsible below yields text. Every getter
		/// returns true, giving null for items that are not project management tasks.
		/// </summary>
		private static bool TryGetProject(MailItem item, out object value)
		{
			value = item is ProjectManagementMailTask task
				&& task.Data.ProjectElement != null
					? task.Data.ProjectElement
					: null;
			return true;
		}

		private static bool TryGetResponsible(MailItem item, out object value)
		{
			// Reading Responsible can throw when a stored Guid no longer matches any user.
			value = item is ProjectManagementMailTask task
				&& task.Data.Responsible != null
					? ((object)task.Data.Responsible).ToString()
					: null;
			return true;
		}

		private static bool TryGetCopyTo(MailItem item, out object value)
		{
			if (item is ProjectManagementMailTask task)
			{
				var users = task.Data.GetCopyTo();
				// Names are joined with "; ", so two users A and B give "A; B"; no users give null
				// rather than an empty string.
				value = users.Length > 0 ? string.Join("; ", (object[])users) : null;
			}
			else
			{
				value = null;
			}
			return true;
		}
	}
}
