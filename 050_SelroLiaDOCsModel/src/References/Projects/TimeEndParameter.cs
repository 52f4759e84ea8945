/*
 * Keeps a task's end date consistent when it is edited. A new end may first update the duration.
 * It is then moved back onto a working day and kept no earlier than the task's editable start or
 * any child's editable end before being stored. Server values are stored as whole dates.
 */
namespace SelroLia.DOCs.Model.References.Projects
{
	using System;
	using System.Linq;

	using SelroLia.DOCs.Model.Parameters;
	using SelroLia.DOCs.Model.Structure;
    using SelroLia.DOCs.References.WorkTime;

	internal class TimeEndParameter : DateTimeParameter
	{
		public TimeEndParameter( ParameterCollection owner, ParameterInfo info )
			: base( owner, info )
		{}

		#region Конец (основной)

		private BaseTaskObject Task
		{
			get { return ( ( ReferenceObjectParameters )Owner ).Object as BaseTaskObject; }
		}

		protected override void SetValue( object value )
		{
			// Null is treated as EmptyValue, so both leave the stored end unchanged.
			DateTime date = value == null ? EmptyValue : ( DateTime )value;

			if ( date == EmptyValue )
				return;

			if ( Task != null && Task.IsMode( TaskEditMode.Duration ) )
			{
				Task.ChangeDurationByEndTime( date );
			}

			date = CheckChildren( date );

			base.SetValue( date );
		}

		//Необходимое значение окончания задачи...
		private DateTime CheckChildren( DateTime date )
		{
			//Если указан несуществующий рабочий день - уменьшаем дату до ближайшего существующего...
			if (Task.WorkTimeManager != null && !Task.WorkTimeManager.IsEmpty)
			{
				// The backward day-by-day search runs only when the calendar reports some work day
				// before the date. A date with no intervals whose previous day has them moves back
				// one day.
				if (Task.WorkTimeManager.ExistWorkDaysLessThan(date))
				{
					while (!Task.WorkTimeManager.GetWorkingIntervals(date).Any())
						date = date.AddDays(-1);
				}
			}

			if ( Task.EditableStartTime.HasValue && date < Task.EditableStartTime.GetValueOrDefault() )
				date = Task.EditableStartTime.Value;

			DateTime maxChildEnd = date;

			foreach ( BaseTaskObject child in Task.Children.Cast<BaseTaskObject>() )
			{
				if ( child.EditableEndTime.HasValue && maxChildEnd < child.EditableEndTime.GetValueOrDefault() )
					maxChildEnd = child.EditableEndTime.Value;
			}

			// For example, an end on the 10th with a child ending on the 12th becomes the 12th,
			// and the duration is recalculated from it.
			if ( date < maxChildEnd )
			{
				date = maxChildEnd;
				Task.ChangeDurationByEndTime( date );
			}

			return date;
		}

		protected override void SetServerValue( object value )
		{
			var t = value as DateTime?;
			if ( t == null )
				return;

			base.SetServerValue( new DateTime( t.Value.Year, t.Value.Month, t.Value.Day ) );
		}

		protected override void SetServerValue( DateTime value )
		{
			base.SetServerValue( new DateTime( value.Year, value.Month, value.Day ) );
		}
		#endregion
	}
}
