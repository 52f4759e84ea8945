/*
 * Wraps the project styles reference, identified by a fixed GUID, and builds its objects. The
 * nested Factory creates the reference and its ProjectStylesTypes class tree from a
 * ParameterGroup, and CreateReferenceObjectForClass turns each class into a
 * ProjectStylesReferenceObject.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ProjectStyles
{
    public class ProjectStylesReference : SpecialReference<ProjectStylesReferenceObject>
    {
        /// <summary>
        /// Ссылка на список Стилей проекта
        /// </summary>
        [Obsolete]
        public ProjectStylesReference()
            // ReSharper disable once UseObjectOrCollectionInitializer
            : base(new Guid("a2538156-3120-4cfd-9e4b-d285a8840f82"))
        {
        }

        /// <summary>
        /// Both public constructors pass the same GUID, so the connection-bound instance and the
        /// parameterless one address the same reference.
        /// </summary>
        public ProjectStylesReference(ServerConnection connection)
            : base(connection, new Guid("a2538156-3120-4cfd-9e4b-d285a8840f82"))
        {
        }

        /// <summary>
        /// Reached only through Factory.CreateReference, which supplies the master parameter group.
        /// </summary>
        private ProjectStylesReference(ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        /// <summary>
        /// The cast relies on the class tree being a ProjectStylesTypes, which is what
        /// Factory.CreateClassTree builds.
        /// </summary>
        public ProjectStylesTypes Classes { get { return (ProjectStylesTypes)base.Classes; } }

        protected override ProjectStylesReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            var type = classObject as ProjectStylesType;

            // A class object of any other type yields null instead of an exception.
            if (type == null)
                return null;
            
            if (type.IsProjectStyle)
                return new ProjectStylesReferenceObject(this);

            // Whether or not IsProjectStyle is set, the result is the same
            // ProjectStylesReferenceObject type.
            return new ProjectStylesReferenceObject(this);
        }

        public class Factory : SpecialReferenceFactory<ProjectStylesReference, ProjectStylesTypes>
        {
            internal Factory()
            {
            }

            public override ProjectStylesReference CreateReference(ParameterGroup masterGroup)
            {
                return new ProjectStylesReference(masterGroup);
            }

            public override ProjectStylesTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new ProjectStylesTypes(masterGroup);
            }
        }
    }
}
