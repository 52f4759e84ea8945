using System;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.TableSections;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.References.ProjectManagementAccess
{
	/// <summary>
	/// One row of an element's access list: a user or group id with the access level it grants, and
	/// an optional comment; any change to it needs unlimited access to the owning element.
	/// </summary>
	public class ProjectManagementAccessObject : SpecialReferenceObject<ProjectManagementAccessReference>
	{
		public class FieldKeys
		{
			/// Имя пользователя
			public static readonly Guid UserName = new Guid("1444afc3-94e2-4ec0-a3c2-ac580b093765");
			/// Ссылка на пользователя
			public static readonly Guid UserId = new Guid("f65f1d07-275e-44cd-9f9e-5492971e7ebf");
			/// Тип доступа
			public static readonly Guid AccessType = new Guid("aff97f60-58d6-4c69-807b-dd7b6abfd770");
			/// Комментарий
			public static readonly Guid Comment = new Guid("b11f6458-76d1-4914-b3eb-0a9c3167d680");
		}

		/// <summary>
		/// Права доступа
		/// </summary>
		public ProjectAccesses Access
		{
			// The level is stored as a plain integer parameter, so an unknown stored number casts
			// to an undefined enum value rather than failing.
			get { return (ProjectAccesses) AccessType.Value; }
			set { AccessType.Value = (int) value; }
		}

		/// <summary>
		/// Создает ссылку на AccessObject.
		/// </summary>
		/// <param name="reference">Справочник, которому принадлежит данная ссылка.</param>
		internal ProjectManagementAccessObject(ProjectManagementAccessReference reference) : base(reference)
		{
		}

		protected override bool OnSaving()
		{
			// Saving is refused outright, with no exception, unless the current user holds
			// unlimited access to the owning project element.
			if (!HasAcess())
			{
				return false;
			}
			return base.OnSaving();
		}

		protected override bool OnBeginingChanges()
		{
			// The same check gates entering edit mode, so an unauthorised user cannot even begin
			// changing a row.
			if (!HasAcess())
			{
				return false;
			}

			return base.OnBeginingChanges();
		}

		protected override bool OnDeleting()
		{
			if (!HasAcess())
			{
				return false;
			}

			return base.OnDeleting();
		}

		protected override bool OnValidateEdit(bool throwOnError)
		{
			if (!HasAcess())
			{
				return false;
			}
			return base.OnValidateEdit(throwOnError);
		}

		private bool HasAcess()
		{
			// With no link, no master or a master that is not a project element, the result is
			// false, so orphaned rows cannot be saved, edited or deleted by anyone.
			ProjectElement element = Reference?.LinkInfo?.MasterObject as ProjectElement;
			return element?.HasAccess(ProjectAccesses.Unlimited) ?? false;
		}

		protected override void OnSave(bool isAdded)
		{
			base.OnSave(isAdded);
			// Runs after the base save so the element recomputes rights from the stored state, not
			// from the state before saving.
			SetAccessChanged();
		}

		protected override void OnDelete()
		{
			base.OnDelete();
			// Deletion also changes effective rights, so the element is told to recompute after
			// it.
			SetAccessChanged();
		}

		private void SetAccessChanged()
		{
			ProjectElement element = MasterObject as ProjectElement;
			element?.SetAccessChanged();
		}


		/// <summary>
		/// Класс, к которому относится данный объект.
		/// </summary>
		/// <seealso cref="ProjectManagementAccessTypes"/>
		/// <seealso cref="ProjectManagementAccessType"/>
		public new ProjectManagementAccessType Class => (ProjectManagementAccessType)base.Class;

		/// <summary>
		/// Параметр 'Имя пользователя'.
		/// </summary>
		/// <remarks>Имя пользователя</remarks>
		public StringParameter UserName => (StringParameter)this[FieldKeys.UserName];

		/// <summary>
		/// Параметр 'Ссылка на пользователя'.
		/// </summary>
		/// <remarks>Ссылка на пользователя</remarks>
		public GuidParameter UserId => (GuidParameter)this[FieldKeys.UserId];

		/// <summary>
		/// Параметр 'Тип доступа'.
		/// </summary>
		/// <remarks>Тип доступа</remarks>
		public Int32Parameter AccessType => (Int32Parameter)this[FieldKeys.AccessType];

		/// <summary>
		/// Параметр 'Комментарий'.
		/// </summary>
		/// <remarks>Комментарий</remarks>
		public StringParameter Comment => (StringParameter)this[FieldKeys.Comment];
	}
}
