using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ProjectManagementAccess
{
	/// <summary>
	/// Класс, описывающий дерево классов специального справочника "ProjectManagementAccessReference".
	/// </summary>
	/// <seealso cref="SpecialClassTree{ClassObjectType}"/>
	/// <seealso cref="ProjectManagementAccessReference"/>
	/// <seealso cref="ProjectManagementAccessType"/>
	public class ProjectManagementAccessTypes : SpecialClassTree<ProjectManagementAccessType>
	{
		/// <summary>
		/// Ключи для поиска классов "ProjectManagementAccessTypes".
		/// </summary>
		public class Keys
		{
			/// <summary>
			/// Класс, содержащий объекты типа "ProjectManagementAccessObject".
			/// </summary>
			public static readonly Guid ProjectManagementAccessObject = new Guid("b13c26cd-b246-4e4a-8f26-87fd305198b7");
		}

		/// <summary>
		/// Создает объект "ProjectManagementAccessTypes".
		/// </summary>
		/// <param name="group">Группа параметров.</param>
		internal ProjectManagementAccessTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// Класс с ключом <see cref="Keys.ProjectManagementAccessObject"/>.
		/// </summary>
		public ProjectManagementAccessType ProjectManagementAccessObject => Find(Keys.ProjectManagementAccessObject);

		/// <summary>
		/// Создает класс с <paramref name="classGuid"/> и его группу параметров.
		/// </summary>
		/// <param name="classGuid"><see cref="SelroLia.DOCs.Model.Classes.ClassObject"/> для создания нового класса.</param>
		/// <returns>Созданный класс.</returns>
		protected override ProjectManagementAccessType CreateClassObject(Guid classGuid)
		{
			// The guid is ignored: every class in this tree is built the same way, and its
			// identity comes from the parameter group the base class attaches.
			return new ProjectManagementAccessType(this);
		}
	}
}
