/*
 * Class tree of the projects reference. CreateClassObject returns a new ProjectType for every
 * class GUID it is given, without looking at the GUID. The Project, Task and BaseTask properties
 * look up their classes by the matching Keys GUIDs through Find, while the Folder key is only
 * tested through ProjectType.IsProjectsFolder.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class ProjectTypes : SpecialClassTree<ProjectType>
    {
        public static class Keys
        {
            public static readonly Guid BaseTask = new Guid( "FF3F7D73-D399-4A96-8328-6DB16D5B8E27" );
            public static readonly Guid Task = new Guid( "978CCC2F-D1FA-44E1-B071-6C86EBAFE04F" );
            public static readonly Guid Project = new Guid( "E6CD47AE-B535-405C-974F-8BBF0B834A37" );
            public static readonly Guid Folder = new Guid( "A7359A2A-39E2-4E40-99AC-EAA5961CECDE" );
        }	
	
        internal ProjectTypes( ParameterGroup group )
            : base( group )
        {
        }

        protected override ProjectType CreateClassObject( Guid classGuid )
        {
            return new ProjectType( this );
        }

        public ProjectType Project
        {
            get => Find( Keys.Project );
        }

        public ProjectType Task
        {
            get => Find( Keys.Task );
        }

        public ProjectType BaseTask
        {
            get => Find( Keys.BaseTask );
        }
    }
}
