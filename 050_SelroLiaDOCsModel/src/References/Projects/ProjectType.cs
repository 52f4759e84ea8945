/*
 * Class object of the projects class tree whose flags test inheritance from the BaseTask, Task,
 * Project and Folder keys in ProjectTypes. ProjectReference uses these flags to choose which
 * object type it creates for a class.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class ProjectType : ClassObject
    {
        internal ProjectType( ProjectTypes owner )
            : base( owner )
        {
        }

        public new ProjectTypes Classes
        {
            get => (ProjectTypes)base.Classes;
        }

        public bool IsBaseTask
        {
            get => this.IsInherit( ProjectTypes.Keys.BaseTask );
        }

        public bool IsTask
        {
            get => this.IsInherit( ProjectTypes.Keys.Task );
        }

        public bool IsProject
        {
            get => this.IsInherit( ProjectTypes.Keys.Project );
        }

        public bool IsProjectsFolder
        {
            get => this.IsInherit( ProjectTypes.Keys.Folder );
        }
    }
}
