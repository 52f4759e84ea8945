using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Assignments
{
	/// <summary>
	/// Жизненный цикл задания: принятие, приостановка, возобновление, выполнение, отказ и отмена (каждое действие
	/// сначала проверяется, затем выполняется в правке задания), данные и тело задания, права текущего пользователя.
	/// Наследники (порученные задания процессов) уточняют проверки и действия.
	/// </summary>
	public partial class AssignmentReferenceObject
	{
		private IAssignmentChangeManager<AssignmentReferenceObject> _linksAndParamsChangeManager;
		private bool _linksAndParamsChangeManagerCreated;

		#region Поля и связи

		/// <summary>
		/// Данные задания, которые хранит его владелец (например, процесс), в виде XML.
		/// </summary>
		public StringParameter ExtendedData => (StringParameter)this[FieldKeys.ExtendedData];

		/// <summary>
		/// Журнал ошибок, возникших при обработке задания.
		/// </summary>
		public StringParameter ErrorLog => (StringParameter)this[FieldKeys.ErrorLog];

		/// <summary>
		/// Формат текста описания задания.
		/// </summary>
		public DescriptionFormatType DescriptionFormatType
		{
			get => (DescriptionFormatType)(int)this[FieldKeys.DescriptionTextFormat];
			set => this[FieldKeys.DescriptionTextFormat].Value = (int)value;
		}

		/// <summary>
		/// Задание в работе.
		/// </summary>
		public bool InProgress => StatusType == AssignmentStatus.InProgress;

		/// <summary>
		/// Исполнитель из хранимой связи.
		/// </summary>
		public User StorageExecutor
		{
			get => this.GetStorageLinkedObject<User>(RelationKeys.Executor);
			set => this.SetStorageLinkedObject(RelationKeys.Executor, value, true);
		}

		/// <summary>
		/// От чьего имени выдано задание.
		/// </summary>
		public User OnBehalf
		{
			get => GetObject(RelationKeys.OnBehalf) as User;
			set => SetLinkedObject(RelationKeys.OnBehalf, value);
		}

		/// <summary>
		/// Связанные материалы из хранимой связи (снимок: его можно менять во время обхода).
		/// </summary>
		public ReferenceObject[] StorageLinkedMaterials => this.GetStorageLinkedObjects(RelationKeys.LinkedMaterials).ToArray();

		public ReferenceObject AddStorageLinkedMaterial(ReferenceObject material) => AddLinkedObject(RelationKeys.LinkedMaterials, material);

		public bool RemoveStorageLinkedMaterial(ReferenceObject material) => RemoveLinkedObject(RelationKeys.LinkedMaterials, material);

		public ReferenceObject AddLinkedMaterial(ReferenceObject material) => AddLinkedObject(RelationKeys.LinkedMaterials, material);

		public ReferenceObject AddFile(FileReferenceObject file) => AddLinkedObject(RelationKeys.Files, file);

		#endregion

		#region Настройки наследников

		/// <summary>
		/// Может ли администратор менять состояние задания.
		/// </summary>
		protected virtual bool AllowAdministrativeStatusChange => true;

		/// <summary>
		/// Можно ли менять срок выполнения задания.
		/// </summary>
		protected virtual bool AllowExecutionPeriod => true;

		/// <summary>
		/// Пересчитывается ли групповое задание по заданиям исполнителей.
		/// </summary>
		protected virtual bool RecalculateGroupAssignment => true;

		/// <summary>
		/// Проверка изменений параметров и связей задания; null — без дополнительной проверки.
		/// </summary>
		protected virtual IAssignmentChangeManager<AssignmentReferenceObject> GetLinksAndParamsChangeManager(AssignmentReference reference) => null;

		private IAssignmentChangeManager<AssignmentReferenceObject> LinksAndParamsChangeManager
		{
			get
			{
				if (!_linksAndParamsChangeManagerCreated)
				{
					_linksAndParamsChangeManager = GetLinksAndParamsChangeManager(Reference);
					_linksAndParamsChangeManagerCreated = true;
				}

				return _linksAndParamsChangeManager;
			}
		}

		public override bool CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
		{
			if (LinksAndParamsChangeManager != null && !LinksAndParamsChangeManager.CanChangeLink(this, link, addObject, removeObject))
				return false;

			return base.CanChangeLink(link, addObject, removeObject);
		}

		/// <summary>
		/// Лицензии, нужные для работы с заданием.
		/// </summary>
		protected virtual IEnumerable<LicenseFunction> GetLicenses()
		{
			yield return LicenseFunction.EditAssignments;
		}

		/// <summary>
		/// Можно ли удалить задание: нужны лицензии задания.
		/// </summary>
		public virtual bool CanRemove()
		{
			var connection = Reference.Connection;
			return GetLicenses().All(connection.HasLicense);
		}

		#endregion

		#region Права текущего пользователя

		/// <summary>
		/// Наследует ли текущий пользователь права пользователя с этим кодом (по доверенности).
		/// </summary>
		protected bool IsCurrentUserHasSameRightsAs(int userId)
		{
			return Reference.UsersAssistance.UserIdsWhoseRightsInheritedByCredentials.Contains(userId);
		}

		/// <summary>
		/// Действует ли текущий пользователь за исполнителя задания по доверенности; credentialOwner — исполнитель.
		/// </summary>
		protected virtual bool IsCurrentUserHasRoleByCredentials(out User credentialOwner)
		{
			credentialOwner = null;

			User executor = StorageExecutor;
			if (executor == null || executor.Id == Reference.Connection.ClientView.UserId || !IsCurrentUserHasSameRightsAs(executor.Id))
				return false;

			credentialOwner = executor;
			return true;
		}

		/// <summary>
		/// Управляет ли текущий пользователь заданием: он его автор.
		/// </summary>
		public virtual bool CheckCurrentUserIsAssignmentManager()
		{
			return SystemFields.AuthorId == Reference.Connection.ClientView.UserId;
		}

		#endregion

		#region Проверки действий

		private bool ValidateStatusChange(AssignmentStatus newStatus, bool throwOnError)
		{
			if (CanChangeStatus(StatusType, newStatus) && StatusType != newStatus)
				return true;

			if (throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return false;
		}

		protected virtual bool ValidateAccept(bool throwOnError, bool reload = true) => ValidateStatusChange(AssignmentStatus.InProgress, throwOnError);

		protected virtual bool ValidateSuspend(bool throwOnError, bool reload = true) => ValidateStatusChange(AssignmentStatus.Suspended, throwOnError);

		protected virtual bool ValidateResume(bool throwOnError, bool reload = true)
		{
			if (StatusType == AssignmentStatus.Suspended)
				return ValidateStatusChange(AssignmentStatus.InProgress, throwOnError);

			if (throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return false;
		}

		protected virtual bool ValidateComplete(bool throwOnError, bool reload = true) => ValidateStatusChange(AssignmentStatus.Completed, throwOnError);

		protected virtual bool ValidateReject(bool throwOnError) => ValidateStatusChange(AssignmentStatus.Rejected, throwOnError);

		protected virtual bool ValidateClose(bool throwOnError, bool reload = true) => ValidateStatusChange(AssignmentStatus.Closed, throwOnError);

		protected virtual bool ValidateElaborate(bool throwOnError, bool reload = true) => ValidateStatusChange(AssignmentStatus.NeedElaboration, throwOnError);

		/// <summary>
		/// Связанное задание можно создать к заданию в работе.
		/// </summary>
		protected virtual bool ValidateCreateLinkedAssignment(bool throwOnError)
		{
			if (InProgress)
				return true;

			if (throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return false;
		}

		protected virtual bool ValidateCancel(bool throwOnError, bool isDependent = false, bool reload = true)
		{
			if (CanCancel())
				return true;

			if (throwOnError)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

			return false;
		}

		#endregion

		#region Действия

		/// <summary>
		/// Принимает задание в работу.
		/// </summary>
		public bool Accept()
		{
			if (!ValidateAccept(true))
				return false;

			this.Modify(a => a.OnAccept());
			return true;
		}

		protected virtual void OnAccept()
		{
			StatusType = AssignmentStatus.InProgress;
		}

		/// <summary>
		/// Приостанавливает задание.
		/// </summary>
		public bool Suspend()
		{
			if (!ValidateSuspend(true))
				return false;

			this.Modify(a => a.OnSuspend());
			return true;
		}

		protected virtual void OnSuspend()
		{
			StatusType = AssignmentStatus.Suspended;
		}

		/// <summary>
		/// Возобновляет приостановленное задание.
		/// </summary>
		public bool Resume()
		{
			if (!ValidateResume(true))
				return false;

			this.Modify(a => a.OnResume());
			return true;
		}

		protected virtual void OnResume()
		{
			StatusType = AssignmentStatus.InProgress;
		}

		/// <summary>
		/// Выполняет задание с комментарием и описанием результата.
		/// </summary>
		public bool Complete(string comment, string description)
		{
			if (!ValidateComplete(true))
				return false;

			this.Modify(a => a.OnComplete(comment, description));
			return true;
		}

		protected virtual void OnComplete(string comment = null, string description = null)
		{
			StatusType = AssignmentStatus.Completed;
			PercentComplete.Value = 1d;
			if (!String.IsNullOrEmpty(comment) || !String.IsNullOrEmpty(description))
				CreateCommentObject(comment, false, String.Empty, description);
		}

		/// <summary>
		/// Отказывается от задания с комментарием.
		/// </summary>
		public bool Reject(string comment)
		{
			if (!ValidateReject(true))
				return false;

			this.Modify(a => a.OnReject(comment));
			return true;
		}

		protected virtual void OnReject(string comment)
		{
			StatusType = AssignmentStatus.Rejected;
			if (!String.IsNullOrEmpty(comment))
				CreateComment(comment, String.Empty);
		}

		protected virtual void OnCancel(CancellationActionOnDependentAssignments action = CancellationActionOnDependentAssignments.RemoveLinkDependentAssignments, bool isDependent = false, string comment = null, DescriptionFormatType detailedFormat = DescriptionFormatType.Text, string detailedDescription = null)
		{
			StatusType = AssignmentStatus.Cancelled;
			if (!String.IsNullOrEmpty(comment) || !String.IsNullOrEmpty(detailedDescription))
				CreateCommentObject(comment, false, String.Empty, detailedDescription);

			if (action == CancellationActionOnDependentAssignments.RemoveLinkDependentAssignments)
				ClearLinks(RelationKeys.DependentAssignments);
		}

		/// <summary>
		/// Отменяет задания, которые можно отменить (проверка каждого; с throwOnError неотменяемое задание — ошибка);
		/// зависимые задания отменяются вместе с ними или лишь отвязываются.
		/// </summary>
		public static void Cancel(AssignmentReferenceObject[] assignments, CancellationActionOnDependentAssignments action, bool isDependent, bool throwOnError, string comment, DescriptionFormatType detailedFormat, string detailedDescription)
		{
			if (assignments == null)
				throw new ArgumentNullException(nameof(assignments));

			foreach (var assignment in assignments)
			{
				if (!assignment.ValidateCancel(throwOnError, isDependent))
					continue;

				var dependents = assignment.DependentAssignments;

				assignment.Modify(a => a.OnCancel(action, isDependent, comment, detailedFormat, detailedDescription));

				if (action == CancellationActionOnDependentAssignments.CancelAll)
					Cancel(dependents.ToArray(), action, true, false, comment, detailedFormat, detailedDescription);
			}
		}

		#endregion

		#region Комментарии и тело задания

		/// <summary>
		/// Комментарий о смене состояния: его текст — комментарий пользователя (или название состояния), заголовок —
		/// название состояния.
		/// </summary>
		protected CommentLinkReferenceObject CreateCommentToChangeStatus(string statusText, bool isSystem, string comment = null, string description = null)
		{
			return CreateCommentObject(String.IsNullOrEmpty(comment) ? statusText : comment, isSystem, statusText, description);
		}

		/// <summary>
		/// Комментарий с заголовком; описание, если есть, дописывается к тексту с новой строки.
		/// </summary>
		protected CommentLinkReferenceObject CreateCommentObject(string text, bool isSystem, string caption, string description)
		{
			if (!String.IsNullOrEmpty(description))
				text = String.IsNullOrEmpty(text) ? description : text + Environment.NewLine + description;

			return CreateComment(text, caption ?? String.Empty);
		}

		/// <summary>
		/// Записывает в описание задания текст (HTML) и, если заданы, комментарии под ним.
		/// </summary>
		public void BuildBody(string text, string comments = null)
		{
			DescriptionFormatType = DescriptionFormatType.Html;
			Description.Value = InsertBodyHtml(builder =>
			{
				builder.Append(text);

				if (!String.IsNullOrEmpty(comments))
				{
					builder.Append("<br />");
					builder.Append(comments);
				}
			});
		}

		/// <summary>
		/// HTML, который пишет fill; с wrapInBody — внутри html/body.
		/// </summary>
		protected string InsertBodyHtml(Action<StringBuilder> fill, bool wrapInBody = true)
		{
			var builder = new StringBuilder();

			if (wrapInBody)
				builder.Append("<html><body>");

			fill(builder);

			if (wrapInBody)
				builder.Append("</body></html>");

			return builder.ToString();
		}

		#endregion

		/// <summary>
		/// Проверка изменений параметров и связей заданий вида TAssignment; задания другого вида не проверяются.
		/// </summary>
		public class AssignmentLinksAndParamsChangeManager<TAssignment> : IAssignmentChangeManager<AssignmentReferenceObject>
			where TAssignment : AssignmentReferenceObject
		{
			protected AssignmentLinksAndParamsChangeManager(AssignmentReference reference)
			{
				Reference = reference ?? throw new ArgumentNullException(nameof(reference));
			}

			protected AssignmentReference Reference { get; }

			public virtual bool CanChangeParameter(TAssignment assignment, Parameter parameter, object newValue) => true;

			public virtual bool CanChangeLink(TAssignment assignment, LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject) => true;

			/// <summary>
			/// Процент выполнения, допустимый в этом состоянии задания.
			/// </summary>
			public static bool CanChangePercentCompleteByOnlyStatus(AssignmentStatus status, double newValue) => CanChangePercentComplete(status, newValue);

			bool IAssignmentChangeManager<AssignmentReferenceObject>.CanChangeParameter(AssignmentReferenceObject assignment, Parameter parameter, object newValue)
				=> !(assignment is TAssignment typed) || CanChangeParameter(typed, parameter, newValue);

			bool IAssignmentChangeManager<AssignmentReferenceObject>.CanChangeLink(AssignmentReferenceObject assignment, LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
				=> !(assignment is TAssignment typed) || CanChangeLink(typed, link, addObject, removeObject);

			bool IAssignmentChangeManager<AssignmentReferenceObject>.ValidateChangePercent(AssignmentReferenceObject assignment, double newPercentComplete, bool throwOnError)
			{
				if (CanChangePercentComplete(assignment.StatusType, newPercentComplete))
					return true;

				if (throwOnError)
					throw new InvalidOperationException(DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

				return false;
			}
		}
	}
}
