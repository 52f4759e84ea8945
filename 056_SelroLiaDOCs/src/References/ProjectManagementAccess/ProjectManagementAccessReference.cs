using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.TableSections;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Parameters.Templates;
using SelroLia.DOCs.Model.Projection;
using SelroLia.DOCs.Model.Queries.FilterConditions;
using SelroLia.DOCs.Model.References.SaveValidators;
using SelroLia.DOCs.Model.Types;
using SelroLia.DOCs.Common;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ProjectManagementAccess
{
	/// <summary>
	/// Ссылка на специальный справочник "ProjectManagementAccessReference".
	/// </summary>
	/// <seealso cref="SpecialReference{ReferenceObjectType}"/>
	/// <seealso cref="ProjectManagementAccessReference"/>
	/// <seealso cref="ProjectManagementAccessTypes"/>
	/// <seealso cref="ProjectManagementAccessType"/>
	public class ProjectManagementAccessReference : SpecialReference<ProjectManagementAccessObject>
	{
		// Фабрика, которая будет создавать ссылки на ProjectManagementAccessReference.

		/// <summary>
		/// Фабрика, которая будет создавать ссылки на ProjectManagementAccessReference.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ProjectManagementAccessReference, ProjectManagementAccessTypes>
		{
			internal Factory()
			{
				// No action required.
			}

			/// <summary>
			/// Метод вызывается при создании ссылки на справочник.
			/// </summary>
			/// <param name="masterGroup">Группа параметров мастер-ссылки.</param>
			/// <returns>Ссылка на <see cref="ProjectManagementAccessReference"/>.</returns>
			public override ProjectManagementAccessReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProjectManagementAccessReference(masterGroup);
			}

			/// <summary>
			/// Метод вызывается при создании дерева классов.
			/// </summary>
			/// <param name="masterGroup">Группа параметров мастер-ссылки.</param>
			/// <returns>Дерево классов <see cref="ProjectManagementAccessReference"/>.</returns>
			public override ProjectManagementAccessTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ProjectManagementAccessTypes(masterGroup);
			}
		}

		/// <summary>
		/// Guid справочника ProjectManagementAccessReference.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("68989495-719e-4bf3-ba7c-d244194890d5");

		/// <summary>
		/// Возвращает права доступа для переданных пользователей.
		/// </summary>
		public ProjectAccesses GetAccesses(IEnumerable<Guid> userHierarchy)
		{
			// ReadOnly is the floor: a user matched by no row still gets read access, and rows can
			// only add rights to it, never remove them.
			var result = ProjectAccesses.ReadOnly;
			foreach (var accessObject in Objects)
			{
				// Deleted and recycled rows are skipped so that rights revoked but not yet purged
				// stop counting at once.
				if (accessObject.IsDeleted || accessObject.IsInRecycleBin)
					continue;

				Guid userId = accessObject.UserId.Value;
				// Rows with an empty user id match nobody, even when the hierarchy happens to
				// contain an empty id. Every matching row in the user's own id or their groups is
				// merged in, so the strongest grant along the hierarchy wins.
				if (userId != Guid.Empty && userHierarchy.Contains(userId))
					result = result.Add(accessObject.Access);
			}

			return result;
		}

		/// <summary>
		/// Создает объект справочника.
		/// </summary>
		/// <param name="masterGroup">Группа параметров мастер-ссылки.</param>
		private ProjectManagementAccessReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Возвращает дерево классов данного справочника.
		/// </summary>
		/// <returns>Дерево классов данного справочника.</returns>
		/// <seealso cref="ProjectManagementAccessTypes"/>
		/// <seealso cref="ProjectManagementAccessType"/>
		public new ProjectManagementAccessTypes Classes => (ProjectManagementAccessTypes)base.Classes;

		/// <summary>
		/// Создает новый объект для переданного класса.
		/// </summary>
		/// <param name="classObject">Класс для которого нужно создать объект.</param>
		/// <returns>Созданный объект.</returns>
		protected override ProjectManagementAccessObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Classes from other trees yield null instead of an object, so only this tree's
			// classes can produce access rows.
			ProjectManagementAccessType type = classObject as ProjectManagementAccessType;
			if (type == null)
				return null;

			return new ProjectManagementAccessObject(this);
		}
	}
}
