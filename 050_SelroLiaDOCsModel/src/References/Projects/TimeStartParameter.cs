/*
 * Keeps a task's start date consistent when it is edited. The date is moved forward to a working
 * day, pulled back to the earliest child start and stored. While the task is changing, the end or
 * the duration is then recalculated according to the edit mode. Server values are stored without
 * the time of day.
 */
namespace SelroLia.DOCs.Model.References.Projects
{
	using System;
	using System.Linq;

	using SelroLia.DOCs.Model.Parameters;
	using SelroLia.DOCs.Model.Structure;

	internal class TimeStartParameter : DateTimeParameter
	{
		public TimeStartParameter( ParameterCollection owner, ParameterInfo info )
			: base( owner, info )
		{}

		#region Начало

		private BaseTaskObject Task
		{
			get { return ( ( ReferenceObjectParameters )Owner ).Object as BaseTaskObject; }
		}

		protected override void SetValue( object value )
		{
			DateTime date = value == null ? EmptyValue : ( DateTime )value;

			if ( date == EmptyValue )
				return;

			date = CheckChildren( date );

			base.SetValue( date );

			if ( Task != null && Task.Changing )
			{
				// With a duration already set, the duration is kept and the end moves. Otherwise
				// the duration is derived from the new start.
				if ( Task.IsDurationSet )
				{
					if ( Task.IsMode( TaskEditMode.Duration ) )
						Task.ChangeEndTimeByDuration( Task.Duration );
				}
				else
				{
					if ( Task.IsMode( TaskEditMode.StartTime ) )
						Task.ChangeDurationByStartTime( Task.StartTime );
				}
			}
		}

		//Необходимое значение начала задачи
		private DateTime CheckChildren( DateTime date )
		{
			if ( Task.WorkTimeManager != null && !Task.WorkTimeManager.IsEmpty )
			{
				while ( !Task.WorkTimeManager.GetWorkingIntervals( date ).Any() )
					date = date.AddDays( 1 );
			}

			foreach ( BaseTaskObject child in Task.Children.Cast<BaseTaskObject>() )
			{
				// Children are applied after the work-day shift. A start on the 15th with a child
				// starting on the 13th becomes the 13th, even if that day has no working
				// intervals.
				if ( child.EditableStartTime.HasValue && date > child.EditableStartTime.GetValueOrDefault() )
					date = child.EditableStartTime.Value;
			}

			return date;
		}

		protected override void SetServerValue( object value )
		{
			var startTime = value as DateTime?;
			if ( startTime == null )
				return;

			base.SetServerValue( new DateTime( startTime.Value.Year, startTime.Value.Month, startTime.Value.Day ) );
		}

		protected override void SetServerValue( DateTime value )
		{
			base.SetServerValue( new DateTime( value.Year, value.Month, value.Day ) );
		}
		#endregion
	}
}
