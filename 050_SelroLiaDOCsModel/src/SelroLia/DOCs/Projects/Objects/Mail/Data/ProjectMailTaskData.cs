/*
 * Stores a project mail task's responsible user, project and copy-to recipients as Guids for XML
 * serialization, and lazily resolves them into reference objects on demand. Setting a Guid drops
 * the cached object, so the next read looks it up again. Setting an object writes its Guid back.
 * Responsible and GetCopyTo query the task's account connection, while Project uses ServerGateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Projects;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Projects.Objects.Mail.Data
{
	[Serializable]
	public class ProjectMailTaskData
	{
		private ProjectMailTask _task;

		private User _responsible;
		private Guid _responsibleGuid;

		private Guid _projectGuid;
		private List<Guid> _copyTo;

		private ProjectReferenceObject _project;

		private bool _isProjectDeleted;

		private List<User> _copyToCash;

		/// <summary>
		/// Task stays null here and must be assigned before Responsible or a non-empty GetCopyTo
		/// can query users.
		/// </summary>
		public ProjectMailTaskData()
		{
		}

		public ProjectMailTaskData(ProjectMailTask task)
		{
			if (task == null)
				throw new ArgumentNullException("task");

			_task = task;
		}

		public User[] GetCopyTo()
		{
			// The cache is returned as a new array, so callers cannot modify it.
			if (_copyToCash != null)
				return _copyToCash.ToArray();

			// An empty list returns without a query and leaves the cache unset.
			if (CopyTo.Count == 0)
				return [];

			var references = _task.Account.Connection.References;
			var users = references.Users;
			var group = users.ParameterGroup;
			// Matches every user whose Guid parameter is one of the CopyTo Guids, fetching all
			// recipients in one query; Guids with no user are simply absent.
			var filter = new Filter(group.ReferenceInfo);
			var path = new ReferencePath(group.ReferenceInfo);

			path.AddParameter(group.Parameters.Find(SystemParameterType.Guid));

			filter.Terms.Add(new ReferenceObjectTerm(group)
			{
				Path = path,
				Operator = ComparisonOperator.IsOneOf,
				Value = CopyTo
			});

			_copyToCash = users.Find(filter).OfType<User>().ToList();

			return _copyToCash.ToArray();
		}

		public void SetCopyTo(User[] users)
		{
			// Dropping the cache makes the next GetCopyTo query the new Guids; passing null leaves
			// no recipients.
			_copyToCash = null;

			CopyTo.Clear();

			if (users != null)
			{
				foreach (var user in users)
					CopyTo.Add(user.Guid);
			}
		}

		[XmlIgnore]
		public ProjectMailTask Task
		{
			get { return _task; }
			internal set { _task = value; }
		}

		[XmlAttribute]
		public Guid ResponsibleGuid
		{
			get { return _responsibleGuid; }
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
				// A user marked not actual is fetched again; an empty Guid skips the lookup.
				if (_responsible == null || _responsible.IsNotActual)
				{
					if (ResponsibleGuid != Guid.Empty)
					{
						_responsible = _task.Account.Connection.References.Users.Find(ResponsibleGuid) as User;

						// An unknown Guid throws instead of yielding null.
						if (_responsible == null)
							throw new InvalidOperationException(string.Format("Can't find user by Guid: {{{0}}}", ResponsibleGuid));
					}
				}

				return _responsible;
			}
			set
			{
				// Null always passes through, so the Guid is cleared to empty.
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
		public Guid ProjectGuid
		{
			get { return _projectGuid; }
			set
			{
				if (_projectGuid == value)
					return;
				
				_isProjectDeleted = false;
				
				_project = null;
				_projectGuid = value;
			}
		}

		[XmlIgnore]
		public ProjectReferenceObject Project
		{
			get
			{
				// _isProjectDeleted stops repeated lookups after a Guid found no project; both
				// setters reset it.
				if (_project == null && ProjectGuid != Guid.Empty && !_isProjectDeleted)
				{
					_project = new ProjectReference(ServerGateway.Connection).Find(ProjectGuid);

					if (_project == null)
						_isProjectDeleted = true;
				}

				return _project;
			}
			set
			{
				if (_project == value)
					return;
				
				_isProjectDeleted = false;
				
				_project = value;
				
				if (value != null)
					_projectGuid = value.SystemFields.Guid;
				else
					_projectGuid = Guid.Empty;
			}
		}

		public List<Guid> CopyTo
		{
			get
			{
				// Created on first access, so readers never see null.
				if (_copyTo == null)
					_copyTo = new List<Guid>();

				return _copyTo;
			}
			set { _copyTo = value; }
		}
	}
}
