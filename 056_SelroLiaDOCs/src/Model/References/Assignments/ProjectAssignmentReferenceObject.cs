/*
 * Models an assignment bound to a project element and keeps both sides in step. When the element
 * link is set on a new assignment, dates, name, executor and controller are copied from the
 * element. On save, the element's Answerable is filled from the executor if it is empty, and its
 * controller is aligned with the assignment's. The factory creates the assignment through the
 * element's one-to-many assignment link, using the project-assignment class, then links it back to
 * the element.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.ProjectManagement;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class ProjectAssignmentReferenceObject : AssignmentReferenceObject
    {
        protected internal ProjectAssignmentReferenceObject( AssignmentReference reference )
            : base( reference )
        {
        }

        /// <summary>
        /// Extends the inherited relation keys with the link-group Guids for the project element
        /// and for used resources.
        /// </summary>
        public new class RelationKeys : AssignmentReferenceObject.RelationKeys
        {
            public RelationKeys() : base() { }
            
            public static readonly Guid ProjectElement = new Guid("fd820875-c5d1-4534-9d4c-f0255c2588a8");
            public static readonly Guid UsedResources = new Guid("92ea070d-9cdd-416c-ad86-674257b59161");
        }
        
        /// <summary>
        /// Yields only linked objects that are ResourcesUsedReferenceObject instances from the
        /// used-resources to-many link.
        /// </summary>
        public IEnumerable<ResourcesUsedReferenceObject> UsedResources => Links.ToMany[RelationKeys.UsedResources].GetLinkedObjects<ResourcesUsedReferenceObject>();
        
        /// <summary>
        /// The base save runs first; an assignment with no project element changes nothing else.
        /// </summary>
        protected override void OnSave( bool isAdded )
        {
            base.OnSave( isAdded );

            if ( ProjectElement == null )
                return;

            // Answerable is filled only when empty, so an element that already has one keeps it.
            if (ProjectElement.Answerable == null && Executor != null)
            {
                ProjectElement.Modify(projectElement => projectElement.Answerable = Executor, true, false, false);
            }
            // Any difference triggers an update, so an assignment with no controller also clears
            // the element's controller.
            if (ProjectElement.Controller != Controller)
            {
                ProjectElement.Modify(projectElement => projectElement.Controller = Controller, true, false, false);
            }
        }
        
        protected override void OnLinkChanged( LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject )
        {
            // Picks the first non-empty of denotation and name, otherwise falls back to the id,
            // for example id 42 gives "[ID]='42'".
            string GetText( ProjectElement projectElement )
            {
                if ( !projectElement.Denotation.IsEmpty )
                    return projectElement.Denotation;

                if ( !projectElement.Name.IsEmpty )
                    return projectElement.Name;

                return GetIdText( projectElement.Id );
            }

            string GetIdText( int id )
            {
                return $"[ID]='{id}'";
            }

            base.OnLinkChanged( link, addedObject, removedObject );

            // Reacts only to changes of the project-element link, only on a not-yet-saved
            // assignment, and not when the element was removed.
            if ( link.LinkGroup.Guid == RelationKeys.ProjectElement && IsAdded && ProjectElement != null )
            {
                StartDate.Value = ProjectElement.StartDate.Value;
                EndDate.Value = ProjectElement.EndDate.Value;

                // A project uses a one-argument message with its own text; a task uses a
                // two-argument message with the task's text and its project's text.
                string name = ProjectElement.Class.IsProject ?
                    string.Format( SelroLia.DOCs.Resources.ProjectManagement.Messages.ExecutionOfProject, GetText( ProjectElement ) ) :
                    string.Format( SelroLia.DOCs.Resources.ProjectManagement.Messages.ExecutionOfTask, GetText( ProjectElement ), GetText( ProjectElement.Project ) );

                Name.Value = name;

                // Executor and controller are overwritten only when the element has a value, so
                // existing ones stay when it has none.
                if ( ProjectElement.Answerable != null )
                    Executor = ProjectElement.Answerable;

                if ( ProjectElement.Controller != null )
                    Controller = ProjectElement.Controller;
            }
        }

        [Obsolete]
        public Func< string, bool > CanSetProjectElementState { set; get; }

        public ProjectElement ProjectElement
        {
            get => GetObject(RelationKeys.ProjectElement) as ProjectElement;
            set => SetLinkedObject(RelationKeys.ProjectElement, value);
        }

        /// <summary>
        /// Exposes the raw object collection of the same used-resources link that UsedResources
        /// filters by type.
        /// </summary>
        public ReferenceObjectCollection UsedResourcesLink => Links.ToMany[RelationKeys.UsedResources].Objects;

        public ReferenceObject AddProjectElementResLinks( ReferenceObject newLinkedObject ) => AddLinkedObject( RelationKeys.UsedResources, newLinkedObject );

        public bool RemoveProjectElementResLinks( ReferenceObject linkedObject ) => RemoveLinkedObject( RelationKeys.UsedResources, linkedObject );
    }

    public static class ProjectAssignmentReferenceObjectsFactory
    {
        /// <summary>
        /// Returns null when the element has no one-to-many assignment link, or when the created
        /// object is not a ProjectAssignmentReferenceObject.
        /// </summary>
        public static ProjectAssignmentReferenceObject Create( ProjectElement projectElement, Users.User answerable = null )
        {
            if ( !( projectElement.Links.ToMany[ ProjectManagementReferenceObject.RelationKeys.Assignments ] is OneToManyLink oneToManyLink ) )
                return null; // нет связи с назначениями

            Reference linkedReference = oneToManyLink.LinkReference;

            ClassObject assignmentTypeClass = linkedReference.Classes.Find( AssignmentTypes.Keys.ProjectAssignment );

            if ( !( linkedReference.CreateReferenceObject( assignmentTypeClass ) is ProjectAssignmentReferenceObject assignment ) )
                return null;

            // The element link is set before the executor, so a given answerable is applied last
            // and replaces any executor set while linking; a null answerable leaves the executor
            // as it is.
            assignment.ProjectElement = projectElement;
            if ( answerable != null )
                assignment.Executor = answerable;

            return assignment;
        }
    }
}
