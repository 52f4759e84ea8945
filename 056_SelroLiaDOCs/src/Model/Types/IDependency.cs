using System;

using SelroLia.DOCs.Utils;

namespace SelroLia.DOCs.Model.Types
{
	/// <summary>
	/// A link between two tasks, identified by their Guid values, with an optional delay between
	/// them.
	/// </summary>
	public interface IDependency
	{
		Guid Id { get; }

		Guid MasterTask { get; }

		Guid SlaveTask { get; }

		bool UseDelay { get; }

		bool CanUseDelayRange { get; }

		TimeSpan MinDelay { get; }

		TimeSpan MaxDelay { get; }

		/// <summary>
		/// Delay bounds in plan steps, alongside the TimeSpan bounds above.
		/// </summary>
		int MinDelayInStep { get; }

		int MaxDelayInStep { get; }

		DependencyType Type { get; }

		event ParameterChangedEventHandler ParameterChanged;

		/// <summary>
		/// isMaxShift selects MaxDelay or MinDelay (MinDelay by default); changeMaster defaults to false.
		/// </summary>
		DateTime ShiftDate(DateTime source, bool isMaxShift = false, bool changeMaster = false);

		void SetDelay(DateTime beginDate, DateTime endDate);

		void Delete();
	}
}
