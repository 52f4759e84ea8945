using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.References.ProjectManagement
{
	/// <summary>
	/// Represents the project folder of project management structure.
	/// </summary>
	public class ProjectFolder : ProjectManagementReferenceObject
	{
		/// <summary>
		/// Only the reference creates folders, through CreateReferenceObjectForClass, so a folder
		/// is always bound to the reference that owns it.
		/// </summary>
		internal ProjectFolder(ProjectManagementReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Returns the name of the folder.
		/// </summary>
		public StringParameter Name => (StringParameter)this[FieldKeys.Name];
	}
}
