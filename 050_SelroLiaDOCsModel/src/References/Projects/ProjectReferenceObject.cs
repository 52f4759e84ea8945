/*
 * Base object of the projects reference. It checks itself out automatically on its first change
 * and can check in a whole project subtree. Its private Parameters collection swaps the generic
 * parameter for the duration, end, start and order fields with TimeSpanParameter,
 * TimeEndParameter, TimeStartParameter and OrderParameter, and CreateParameters installs that
 * collection for each instance. AutoCheckOut starts true in the constructor and is cleared by
 * CheckInProject.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Projects
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
    public class ProjectReferenceObject : SpecialReferenceObject<ProjectReference>
    {
        internal static class ProjectReferenceObjectFields
        {
            public static readonly Guid Name = new Guid( "D85FF25E-864A-4456-AA39-3B98E37ED1CF" );
        }

        private class Parameters : ReferenceObjectParameters
        {
            public Parameters( ProjectReferenceObject owner )
                : base( owner )
            {
            }

            protected override Parameter CreateParameter( ParameterInfo info )
            {
                if ( info.Guid == BaseTaskObject.Fields.Duration )
                    return new TimeSpanParameter( this, info );

                if ( info.Guid == BaseTaskObject.Fields.EndTime )
                    return new TimeEndParameter( this, info );

                if ( info.Guid == BaseTaskObject.Fields.StartTime )
                    return new TimeStartParameter( this, info );

                if ( info.Guid == BaseTaskObject.Fields.Order )
                    return new OrderParameter( this, info );

                return base.CreateParameter( info );
            }
        }

        internal ProjectReferenceObject( ProjectReference reference )
            : base( reference )
        {
            AutoCheckOut = true;
        }

        public string Name
        {
            get => this[ProjectReferenceObjectFields.Name].ToString();
            set => this[ProjectReferenceObjectFields.Name].Value = value;
        }

        protected override bool OnBeginingChanges()
        {
            // Checks out only when AutoCheckOut is on, the reference supports the desktop and the
            // object has no lock yet; this happens before the base begins the change.
            if ( AutoCheckOut && Reference.ParameterGroup.SupportsDesktop && LockState == ReferenceObjectLockState.None )
                Desktop.Desktop.CheckOut( this, false );

            return base.OnBeginingChanges();
        }

        public void CheckInProject( bool ShowSaveDialog )
        {
            if ( !Reference.ParameterGroup.SupportsDesktop )
                return;

            List<DesktopObject> checkInProjects = new List<DesktopObject>();

            // Gathers every loaded descendant that the current user has checked out and turns off
            // AutoCheckOut on each project descendant, so later edits to them no longer trigger a
            // check-out.
            foreach ( ReferenceObject item in Children.RecursiveLoad() )
            {
                if ( item == null )
                    continue;

                if ( item.IsCheckedOutByCurrentUser )
                    checkInProjects.Add( (DesktopObject)item );

                if ( item is ProjectReferenceObject )
                    ((ProjectReferenceObject)item).AutoCheckOut = false;
            }

            AutoCheckOut = false;

            // The object itself is added last, after its descendants, and only if the current user
            // holds it.
            if ( Reference.ParameterGroup.SupportsDesktop && IsCheckedOutByCurrentUser )
                checkInProjects.Add( this );

            Desktop.Desktop.CheckIn( checkInProjects, Messages.ProjectAutoSaveMessage, ShowSaveDialog );
        }

        protected override ReferenceObjectParameters CreateParameters()
        {
            return new Parameters( this );
        }

        public bool AutoCheckOut { get; set; }
    }
}
