/*
 * Event data for a change of one link on a project element. It holds the link, the object that was
 * linked and the object that was unlinked. All values are fixed in the constructor, and the class
 * does not derive from EventArgs.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Types
{
    public class ProjectElementLinkChangedArgs
    {
        public ProjectElementLinkChangedArgs(ProjectElement projectElement, LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
        {
            ProjectElement = projectElement;
            Link = link;
            AddedObject = addedObject;
            RemovedObject = removedObject;
        }

        #region Свойства

        public ProjectElement ProjectElement { get; }

        public LinkInfo Link { get; }

        public ReferenceObject AddedObject { get; }

        public ReferenceObject RemovedObject { get; }

        #endregion Свойства
    }
}
