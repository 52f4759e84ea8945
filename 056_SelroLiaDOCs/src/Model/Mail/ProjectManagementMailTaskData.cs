/*
 * Holds the project-management fields of a mail task in a form XmlSerializer can write, storing
 * the responsible user, the linked project element and the copy recipients as Guids. The matching
 * objects are looked up lazily through the task's account connection and cached. Setting a Guid
 * clears its cached object, and setting an object rewrites its Guid. When no Guids are stored, the
 * element falls back to the task's first project-element attachment, and the responsible user
 * falls back to that element's Answerable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Mail
{
	[Serializable]
	public class ProjectManagementMailTaskData
	{
		private ProjectManagementMailTask _task;

		private User _responsible;
		private Guid _responsibleGuid;
		private Guid _projectElementGuid;
		private List<Guid> _copyTo;

		private ProjectElement _projectElement;
		/// <summary>
		/// Records that a lookup came back empty, so the ProjectElement getter does not query again
		/// until a new Guid or element is assigned.
		/// </summary>
		private bool _isProjectElementDeleted;

		/// <summary>
		/// Cached result of GetCopyTo, where null means not loaded; only SetCopyTo clears it.
		/// </summary>
		private List<User> _copyToCash;

		/// <summary>
		/// XmlSerializer needs a parameterless constructor; _task stays null here and must be
		/// assigned through Task before any lookup by Guid.
		/// </summary>
		public ProjectManagementMailTaskData()
		{
		}

		public ProjectManagementMailTaskData(ProjectManagementMailTask task)
		{
			if (task == null)
				throw new ArgumentNullException(nameof(task));

			_task = task;
		}

		public User[] GetCopyTo()
		{
			if (_copyToCash != null)
				return _copyToCash.ToArray();

			if (CopyTo.Count == 0)
				return Array.Empty<User>();

			UserReference users = _task.Account.Connection.References.Users;

			Filter filter = new Filter(users.ParameterGroup.ReferenceInfo);
			// A single IsOneOf query covers every stored Guid; Guids with no matching User are
			// dropped, so the result can be shorter than CopyTo.
			filter.Terms.AddTerm(users.ParameterGroup.SystemParameters.Find(SystemParameterType.Guid), ComparisonOperator.IsOneOf, CopyTo);
			_copyToCash = users.Find(filter, null).OfType<User>().ToList();

			return _copyToCash.ToArray();
		}

		public void SetCopyTo(User[] users)
		{
			_copyToCash = null;
			CopyTo.Clear();

			if (users != null)
			{
				foreach (User user in users)
				{
					CopyTo.Add(user.SystemFields.Guid);
				}
			}
		}

		[XmlIgnore]
		public ProjectManagementMailTask Task
		{
			get => _task;
			internal set => _task = value;
		}

		[XmlAttribute]
		public Guid ResponsibleGuid
		{
			get => _responsibleGuid;
			set
			{
				if (_responsibleGuid == value)
					return;

				_responsible = null;
				_responsibleGuid = value;
			}
		}

		[XmlIgnore]
		public User Responsible
		{
			get
			{
				// A cached user flagged IsNotActual is reloaded, not returned.
				if (_responsible == null || _responsible.IsNotActual)
				{
					// A stored Guid takes precedence over the project element, and a Guid that
					// matches no user throws instead of falling back.
					if (ResponsibleGuid != Guid.Empty)
					{
						_responsible = _task.Account.Connection.References.Users.Find(ResponsibleGuid) as User;

						if (_responsible == null)
							throw new InvalidOperationException($"Can't find user by Guid: {{{ResponsibleGuid}}}");
					}
					else if (ProjectElement != null)
					{
						_responsible = ProjectElement.Answerable;

						// Writes the field directly instead of the setter, keeping the cached
						// user; the fallback Guid is then serialized like an explicit one.
						if (_responsible != null)
							_responsibleGuid = _responsible.SystemFields.Guid;
					}
				}

				return _responsible;
			}
			set
			{
				// Assigning null always runs, so the Guid is reset to Empty.
				if (_responsible == value && value != null)
					return;

				_responsible = value;

				if (value != null)
					_responsibleGuid = value.SystemFields.Guid;
				else
					_responsibleGuid = Guid.Empty;
			}
		}

		[XmlAttribute]
		public Guid ProjectElementGuid
		{
			get => _projectElementGuid;
			set
			{
				if (_projectElementGuid == value)
					return;

				_isProjectElementDeleted = false;
				_projectElement = null;
				_projectElementGuid = value;
			}
		}

		[XmlIgnore]
		public ProjectElement ProjectElement
		{
			get
			{
				if (_projectElement == null && !_isProjectElementDeleted)
				{
					if (ProjectElementGuid != Guid.Empty)
					{
						_projectElement = new ProjectManagementReference(_task.Account.Connection).Find(ProjectElementGuid) as ProjectElement;
					}
					else
					{
						if (_task != null)
							_projectElement = _task.Attachments.OfType<ObjectAttachment>().FirstOrDefault(a => a.Object is ProjectElement)?.Object as ProjectElement;

						if (_projectElement != null)
							_projectElementGuid = _projectElement.SystemFields.Guid;
					}

					// Set for either failed path, by Guid or by attachment.
					if (_projectElement == null)
						_isProjectElementDeleted = true;
				}

				return _projectElement;
			}
			set
			{
				if (_projectElement == value)
					return;

				_isProjectElementDeleted = false;

				_projectElement = value;

				if (value != null)
					_projectElementGuid = value.SystemFields.Guid;
				else
					_projectElementGuid = Guid.Empty;
			}
		}

		public List<Guid> CopyTo
		{
			// Created on first read, so CopyTo never returns null, even after null is assigned.
			get => _copyTo ?? (_copyTo = new List<Guid>());
			set => _copyTo = value;
		}
	}
}
