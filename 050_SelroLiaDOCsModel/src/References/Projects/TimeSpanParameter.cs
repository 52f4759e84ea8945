/*
 * Handles edits to a task's duration. In end-time mode the end is recalculated from the new
 * duration first. The value is then stored and copied to every labour resource link of the task.
 */
namespace SelroLia.DOCs.Model.References.Projects
{
	using System;
	using System.Linq;

	using SelroLia.DOCs.Model.Parameters;
	using SelroLia.DOCs.Model.Structure;

	internal class TimeSpanParameter : Int32Parameter
	{
		public TimeSpanParameter( ParameterCollection owner, ParameterInfo info ) 
			: base( owner, info )
		{}
		
		#region Время

		private BaseTaskObject Task
		{
			get { return ( ( ReferenceObjectParameters )Owner ).Object as BaseTaskObject; }
		}

		protected override void SetValue( object value )
		{
			// Convert.ToInt32 turns null into 0, so clearing the value gives a zero duration.
			int duration = Convert.ToInt32( value );

			if ( Task != null && Task.IsMode( TaskEditMode.EndTime ) )
			{
				Task.ChangeEndTimeByDuration( duration );
			}

			base.SetValue( value );

			UpdateResource( duration );
		}

        private void UpdateResource( int duration )
        {
            if ( Task == null )
                return;

            foreach ( LabourResourceLinkObject resource in Task.ResourceLinks.OfType<LabourResourceLinkObject>() )
            {
                resource.SetDuration( duration );
            }
        }

        #endregion
    }
}
