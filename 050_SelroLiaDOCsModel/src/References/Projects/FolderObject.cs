namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Represents a folder object.
	/// </summary>
	public class FolderObject : ProjectReferenceObject
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="reference">A reference to which the object will belong.</param>
		internal FolderObject(ProjectReference reference)
			: base(reference)
		{ }
    }
}
