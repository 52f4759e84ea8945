#region Using Directives

using System;
using SelroLia.DOCs.Common.DataStructures.Intervals;

#endregion

namespace SelroLia.DOCs.Model.References.Projects
{
	public struct TimeInterval
	{
		/// <summary>
		/// Swapped arguments are reordered, so a newly built interval never has StartTime after
		/// EndTime and its Duration is never negative.
		/// </summary>
		public TimeInterval(DateTime start, DateTime end)
		{
			if (start > end)
			{
				StartTime = end;
				EndTime = start;

				return;
			}

			StartTime = start;
			EndTime = end;
		}

		public TimeInterval(DateTimeInterval interval) : this(interval.Start, interval.End)
		{
		}

		#region Parameters

		/// <summary>
		/// Свойство, определяющее начало временного интервала
		/// </summary>
		public DateTime StartTime { get; set; }

		/// <summary>
		/// Свойство, определяющее конец временного интервала
		/// </summary>
		public DateTime EndTime { get; set; }

		/// <summary>
		/// Свойство, задающее длительность интервала
		/// </summary>
		public TimeSpan Duration => EndTime - StartTime;

		#endregion

		#region Methods

		/// <summary>
		/// Метод, определяющий, пересекается ли данный временной интервал с заданным интервалом
		/// </summary>
		/// <param name="start">Начало интервала</param>
		/// <param name="end">Конец интервала</param>
		public bool IsTimeIntersects(DateTime start, DateTime end)
		{
			// The ends do not count as overlap, so 10:00–12:00 and 12:00–13:00 do not intersect.
			if (end <= StartTime || start >= EndTime)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Метод, ограничивающий интервал заданным диапазоном
		/// </summary>
		/// <param name="start">Левая граница</param>
		/// <param name="end">Правая граница</param>
		public void SetBounds(DateTime start, DateTime end)
		{
			// Each side is only pulled inward, so a range wider than the interval leaves it
			// unchanged.
			if (StartTime < start)
			{
				StartTime = start;
			}

			if (EndTime > end)
			{
				EndTime = end;
			}
		}

		/// <summary>
		/// Переопределенный метод ToString
		/// </summary>
		public override string ToString()
		{
			return $"{StartTime} - {EndTime}";
		}

		#endregion
		/// <summary>
		/// Переопределяем метод Equals чтобы сравнивать TimeInterval
		/// </summary>
		/// <param name="other">Объект для сравнения</param>
		/// <returns>True - совпадают, false - иначе</returns>
		public readonly bool Equals(TimeInterval other)
		{
			// DateTime.Equals compares ticks only, so equal times with a different Kind still
			// match.
			return StartTime.Equals(other.StartTime) && EndTime.Equals(other.EndTime);
		}

		public override readonly bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (obj is TimeInterval intervalObj)
			{
				return Equals(intervalObj);
			}

			return false;
		}

		public override readonly int GetHashCode()
		{
			unchecked
			{
				var hashCode = base.GetHashCode();
				hashCode = (hashCode * 397) ^ StartTime.GetHashCode();
				hashCode = (hashCode * 397) ^ EndTime.GetHashCode();

				return hashCode;
			}
		}

		/// <summary>
		/// Both operators go through Equals, so == and != always agree with it.
		/// </summary>
		public static bool operator ==(TimeInterval interval1, TimeInterval interval2) => interval1.Equals(interval2);

		public static bool operator !=(TimeInterval interval1, TimeInterval interval2) => !interval1.Equals(interval2);
	}
}
