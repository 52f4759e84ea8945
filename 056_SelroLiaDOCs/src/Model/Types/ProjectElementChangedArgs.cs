/*
 * Change event data that adds the affected project element and two flags: whether its date
 * parameters changed and whether its style set changed.
 */
using SelroLia.DOCs.References.ProjectManagement;

namespace SelroLia.DOCs.Model.Types
{
    public class ProjectElementChangedArgs : ObjectChangedArgs
    {
        public ProjectElement ProjectElement
        {
            get;
            internal set;
        }

        public bool IsDateParametersModified
        {
            get;
            internal set;
        }

        public bool IsStyleSetChanged
        {
            get;
            internal set;
        }
    }
}
