/*
 * Event argument types: one carries a changed dependency and a flag for whether dependencies must
 * be complied, the other carries the project elements that complying modified.
 */
namespace SelroLia.DOCs.Model.Types
{
	internal class DependencyChangedArgs : ObjectChangedArgs
	{
		public IDependency Dependency
		{
			get;
			internal set;
		}

		public bool IsComplyDependenciesRequired
		{
			get;
			internal set;
		}
	}

	public class ComplyDependencyEventArgs
	{
		public ComplyDependencyEventArgs(SelroLia.DOCs.References.ProjectManagement.ProjectElement[] elements)
		{
			ModifiedElements = elements;
		}

		public SelroLia.DOCs.References.ProjectManagement.ProjectElement[] ModifiedElements { get; private set; }
	}
}
