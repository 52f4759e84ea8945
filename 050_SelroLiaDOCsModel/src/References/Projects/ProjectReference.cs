/*
 * Creates project-reference objects of the kind that matches each class: task, project, folder,
 * base task or generic. It passes error-link dialog requests to a subscribed handler. It also
 * orders loaded objects so tasks come in outline order ahead of all other objects. The comparer
 * walks each task up through its parent tasks and compares order numbers at the first level where
 * the two chains split. The nested factory builds the reference and its class tree. It also adds
 * the task parameters and the parent-tasks link to the load settings.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class ErrorLinkDialogEventArgs
    {
        /// <summary>
        /// Handled starts false.
        /// </summary>
        public ErrorLinkDialogEventArgs( TaskLinkReferenceObject errorLink )
        {
            ErrorLink = errorLink;
            Handled = false;
        }

        public TaskLinkReferenceObject ErrorLink { get; private set; }

        public bool Handled { get; set; }
    }

    public class ProjectReference : SpecialReference<ProjectReferenceObject>
    {
        /// <summary>
        /// The handler's return value becomes the result of ShowErrorLinkDialog.
        /// </summary>
        public event Func<ErrorLinkDialogEventArgs, bool> ErrorLinkDialogEvent;

        [Obsolete]
        public ProjectReference()
            : base( SpecialReference.Projects )
        {
        }

        public ProjectReference( ServerConnection connection )
            : base( connection, SpecialReference.Projects )
        {
        }

        private ProjectReference( ParameterGroup masterGroup )
            : base( masterGroup )
        {
        }

        public bool ShowErrorLinkDialog( TaskLinkReferenceObject errorLink )
        {
            // With no subscriber the dialog counts as not shown.
            if ( ErrorLinkDialogEvent == null )
                return false;

            // With several subscribers, only the last handler's return value is kept.
            return ErrorLinkDialogEvent( new ErrorLinkDialogEventArgs( errorLink ) );
        }

        protected override ProjectReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
        {
            // Classes that are not a ProjectType yield null.
            ProjectType type = classObject as ProjectType;
            if ( type == null )
                return null;

            // Checks run in this order and the first match wins, so a type that is both a task and
            // a base task becomes a TaskObject.
            if ( type.IsTask )
                return new TaskObject( this );

            if ( type.IsProject )
                return new ProjectObject( this );

            if ( type.IsProjectsFolder )
                return new FolderObject( this );

            if ( type.IsBaseTask )
                return new BaseTaskObject( this );

            return new ProjectReferenceObject( this );
        }

        public new ProjectTypes Classes
        {
            // Null if the base class tree is not a ProjectTypes.
            get => base.Classes as ProjectTypes;
        }

        public override IComparer<ProjectReferenceObject> GetAfterLoadSortComparer()
        {
            return new AfterLoadComparer();
        }

        internal class AfterLoadComparer : IComparer<ProjectReferenceObject>, IComparer<ReferenceObject>
        {
            #region IComparer<ProjectReferenceObject> Members

            int IComparer<ProjectReferenceObject>.Compare( ProjectReferenceObject x, ProjectReferenceObject y )
            {
                return Compare( x, y );
            }

            #endregion

            #region IComparer<ReferenceObject> Members

            public int Compare( ReferenceObject x, ReferenceObject y )
            {
                // Objects that are not tasks compare equal to each other and go after tasks.
                if ( !(x is BaseTaskObject) )
                    return y is BaseTaskObject ? 1 : 0;

                if ( !(y is BaseTaskObject) )
                    return -1;

                // Siblings are ordered by their order numbers alone.
                if ( x.Parent == y.Parent )
                    return ((BaseTaskObject)x).TaskOrderNumber.CompareTo(((BaseTaskObject)y).TaskOrderNumber);

                // The chain starts with x itself and climbs through parent tasks, so its last
                // entry is the topmost task.
                List<BaseTaskObject> tasksX = new List<BaseTaskObject>(10);

                while ( x is BaseTaskObject )
                {
                    tasksX.Add( (BaseTaskObject)x );
                    x = (ProjectReferenceObject)x.Parent;
                }

                List<BaseTaskObject> tasksY = new List<BaseTaskObject>(10);

                while ( y is BaseTaskObject )
                {
                    tasksY.Add( (BaseTaskObject)y );
                    y = (ProjectReferenceObject)y.Parent;
                }

                // Only as many levels as the shorter chain can be compared, counting down from the
                // top.
                int countCommonParentTask = Math.Min( tasksX.Count, tasksY.Count );

                // i = 1 compares the topmost tasks. Example: x = A→A2→A2.1 gives the chain [A2.1,
                // A2, A], and y = A→A3 gives [A3, A]. At i = 1 both entries are A. At i = 2 the
                // entries are A2 and A3, so the order numbers 2 and 3 give -1.
                for ( int i = 1; i <= countCommonParentTask; i++ )
                {
                    BaseTaskObject item1 = tasksX[tasksX.Count - i];
                    BaseTaskObject item2 = tasksY[tasksY.Count - i];
                    if ( (ReferenceObject)item1 != (ReferenceObject)item2 )
                        //параллельная задача была найдена
                        return item1.TaskOrderNumber.CompareTo(item2.TaskOrderNumber);
                }

                // Reached when one chain is the top part of the other, so a task and any of its
                // subtasks compare equal.
                return 0;
            }

            #endregion
        }

        internal class Factory : SpecialReferenceFactory<ProjectReference, ProjectTypes>
        {
            public override ProjectReference CreateReference( ParameterGroup masterGroup )
            {
                return new ProjectReference( masterGroup );
            }

            public override ProjectTypes CreateClassTree( ParameterGroup masterGroup )
            {
                return new ProjectTypes( masterGroup );
            }

            public override void LoadRequiredParameters( LoadSettings settings, bool oneToOneLink )
            {
                // Every load of this reference fetches these task fields together with the
                // parent-tasks link.
                settings.AddParameters( new Guid[]
				{
					BaseTaskObject.Fields.StartTime,
					BaseTaskObject.Fields.EndTime,
					BaseTaskObject.Fields.Duration,
					BaseTaskObject.Fields.IsFixingTask,
					BaseTaskObject.Fields.Description,
					BaseTaskObject.Fields.Resources,
					BaseTaskObject.Fields.Labels,
					BaseTaskObject.Fields.Progress,
					BaseTaskObject.Fields.Plan,
					BaseTaskObject.Fields.TopText,
					BaseTaskObject.Fields.BottomText,
					BaseTaskObject.Fields.LeftText,
					BaseTaskObject.Fields.RightText,
					BaseTaskObject.Fields.InsideText,
					BaseTaskObject.Fields.State,
					BaseTaskObject.Fields.Owner,
					BaseTaskObject.Fields.Color,
					BaseTaskObject.Fields.Style,
					BaseTaskObject.Fields.Order,
					TaskObject.TaskFields.ParentTasks,
				} );
            }
        }
    }
}
