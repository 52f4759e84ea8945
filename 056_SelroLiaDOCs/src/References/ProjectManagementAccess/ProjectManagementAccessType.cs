using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ProjectManagementAccess
{
	/// <summary>
	/// Класс "ProjectManagementAccessType". Отражает класс специального справочника "ProjectManagementAccessReference".
	/// </summary>
	/// <seealso cref="ClassObject"/>
	/// <seealso cref="ProjectManagementAccessReference"/>
	/// <seealso cref="ProjectManagementAccessTypes"/>
	public class ProjectManagementAccessType : ClassObject
	{
		/// <summary>
		/// Создает класс "ProjectManagementAccessType".
		/// </summary>
		internal ProjectManagementAccessType(ProjectManagementAccessTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Возвращает владельца класса.
		/// </summary>
		/// <returns>Владелец класса.</returns>
		public new ProjectManagementAccessTypes Classes => (ProjectManagementAccessTypes)base.Classes;

		/// <summary>
		/// Наследуется ли объект типа <see cref="ProjectManagementAccessType"/> от класса ProjectManagementAccessObject.
		/// </summary>
		public bool IsProjectManagementAccessObject => IsInherit(ProjectManagementAccessTypes.Keys.ProjectManagementAccessObject);
	}
}
